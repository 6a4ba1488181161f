/*
 * Renders the effective-configuration view of a service status as a Blazor component. It shows one
 * container holding an option-help popover, a read-only source popover, a toolbar, the config
 * panels and the save flow. The injected edit session is the shared state: its Ui part tracks edit
 * mode and the active field, and its Draft part holds pending changes and validation results.
 * Panels reach the session and a callback context through two nested cascading values. Each time
 * the draft changes, the cross-option validator re-runs over the pending option changes and writes
 * its issues back into the draft. The component keeps only view state locally: the search term,
 * the open panel ids, and the popover and modal flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DnsmasqWebUI.Extensions.Interop;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Validation.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace DnsmasqWebUI.Components.EffectiveConfig;

public class EffectiveConfigSection : ComponentBase, IDisposable
{
    /// <summary>When false, the search box in the toolbar is hidden.</summary>
    [Parameter]
    public bool ShowSearchBox { get; set; } = true;

    [Inject]
    private IJSRuntime JSRuntime
    {
        get;
        set;
    }


    [Inject]
    private IEffectiveConfigCrossOptionValidationService CrossOptionValidation
    {
        get;
        set;
    }

    [Inject]
    private IEffectiveConfigEditSession Session
    {
        get;
        set;
    }

    /// <summary>
    /// Never null once the user has typed, because OnSearchTermChanged maps a null value to an
    /// empty string.
    /// </summary>
    private string _searchTerm = "";
    /// <summary>
    /// Ids of the expanded sections. The same set instance is passed to the panels as
    /// OpenSectionIds, so toggles, ExpandAll and CollapseAll change what the panels read on their
    /// next render.
    /// </summary>
    private readonly HashSet<string> _openPanels = new();
    private bool _showSaveModal;

    // Option help state
    private string _optionHelpKey;
    private string _optionHelpAnchorId;
    private string _optionHelpTitle = "Option help";
    private bool _showOptionHelp;
    /// <summary>
    /// Captured during render, so it is null before the first render; every use goes through the
    /// null-conditional operator.
    /// </summary>
    private OptionHelpController _optionHelpControllerRef;

    // Readonly badge popover state
    private bool _showReadonlyPopover;
    /// <summary>
    /// Like the option-help reference, it is captured at render time and may still be null when
    /// badge events arrive.
    /// </summary>
    private ReadonlyPopoverController _readonlyPopoverControllerRef;
    private string _readonlyPopoverAnchorId;
    private ConfigValueSource _readonlyPopoverSource;
    private string _readonlyPopoverOptionName;
    private object _readonlyPopoverValue;

    /// <summary>Service status whose effective configuration is shown.</summary>
    [Parameter]
    public DnsmasqServiceStatus Status
    { get; set; }

    /// <summary>Configuration context for evaluating visibility conditions.</summary>
    [Parameter]
    public EffectiveConfigContext Context { get; set; }

    /// <summary>
    /// Raised by the save flow after a save, and also awaited by
    /// ContinueEditingAfterSavedFailureAsync before it re-enters edit mode.
    /// </summary>
    [Parameter]
    public EventCallback OnSaveCompleted { get; set; }

    /// <summary>
    /// Built once in OnInitialized and cascaded to the panels. Children use its delegates to
    /// request popovers and to activate, commit or revert fields without holding a reference to
    /// this component.
    /// </summary>
    private EffectiveConfigUiContext _uiContext;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no status, nothing is rendered at all, neither the toolbar nor the popovers.
        if (Status == null)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ec-container");
        // A click that reaches the container clears the active field, but only in edit mode with a
        // field active (see DeactivateActiveFieldIfClicked).
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeactivateActiveFieldIfClicked));
        builder.AddAttribute(3, "b-pkk6v03r2s");

        builder.OpenComponent<OptionHelpController>(4);
        builder.AddComponentParameter(5, "Visible", _showOptionHelp);
        builder.AddComponentParameter(6, "HelpKey", _optionHelpKey);
        builder.AddComponentParameter(7, "AnchorId", _optionHelpAnchorId);
        builder.AddComponentParameter(8, "Title", _optionHelpTitle);
        builder.AddComponentParameter(9, "OnCloseRequested", EventCallback.Factory.Create(this, CloseOptionHelp));
        builder.AddComponentReferenceCapture(10, value => _optionHelpControllerRef = (OptionHelpController)value);
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\n    ");

        builder.OpenComponent<ReadonlyPopoverController>(12);
        builder.AddComponentParameter(13, "Visible", _showReadonlyPopover);
        builder.AddComponentParameter(14, "AnchorId", _readonlyPopoverAnchorId);
        builder.AddComponentParameter(15, "Source", _readonlyPopoverSource);
        // A null option name is passed to the popover as an empty string.
        builder.AddComponentParameter(16, "OptionName", _readonlyPopoverOptionName ?? "");
        builder.AddComponentParameter(17, "Value", _readonlyPopoverValue);
        builder.AddComponentParameter(18, "ManagedFilePath", Status?.ManagedFilePath);
        builder.AddComponentParameter(19, "OnCloseRequested", EventCallback.Factory.Create(this, CloseReadonlyPopover));
        builder.AddComponentReferenceCapture(20, value => _readonlyPopoverControllerRef = (ReadonlyPopoverController)value);
        builder.CloseComponent();

        var views = EffectiveConfigViews.GetViewsForContext(Context);
        // True only when there is at least one view and every view's section is open. With views A
        // and B and only A open, it is false. With zero views it is also false, so the toolbar
        // never reports an empty list as fully expanded.
        var allSectionsExpanded = views.Count > 0 && views.All(v => _openPanels.Contains(v.SectionId));

        builder.OpenComponent<EffectiveConfigToolbar>(21);
        builder.AddComponentParameter(22, "ShowSearchBox", ShowSearchBox);
        builder.AddComponentParameter(23, "SearchTerm", _searchTerm);
        builder.AddComponentParameter(24, "SearchTermChanged", EventCallback.Factory.Create<string>(this, OnSearchTermChanged));
        builder.AddComponentParameter(25, "IsEditMode", Session.Ui.IsEditMode);
        builder.AddComponentParameter(26, "PendingChangesCount", Session.Draft.PendingChanges.Count);
        builder.AddComponentParameter(27, "ValidationSummary", Session.Draft.GetValidationSummary());
        builder.AddComponentParameter(28, "AllSectionsExpanded", allSectionsExpanded);
        builder.AddComponentParameter(29, "OnExpandAll", EventCallback.Factory.Create(this, ExpandAll));
        builder.AddComponentParameter(30, "OnCollapseAll", EventCallback.Factory.Create(this, CollapseAll));
        builder.AddComponentParameter(31, "OnEnterEditMode", EventCallback.Factory.Create(this, EnterEditMode));
        builder.AddComponentParameter(32, "OnExitEditModeWithConfirm", EventCallback.Factory.Create(this, ExitEditModeWithConfirmAsync));
        builder.AddComponentParameter(33, "OnOpenSaveModal", EventCallback.Factory.Create(this, OpenSaveModal));
        builder.CloseComponent();
        builder.AddMarkupContent(34, "\n    ");

        // The fragments nest as session cascade, then UI-context cascade, then panels. Anything
        // below the panels can therefore receive both the session and the callback context.
        RenderFragment panelsContent = panelsBuilder =>
        {
            panelsBuilder.OpenComponent<EffectiveConfigPanels>(41);
            panelsBuilder.AddComponentParameter(42, "Status", Status);
            panelsBuilder.AddComponentParameter(43, "Context", Context);
            panelsBuilder.AddComponentParameter(44, "SearchTerm", _searchTerm);
            panelsBuilder.AddComponentParameter(45, "OpenSectionIds", _openPanels);
            panelsBuilder.AddComponentParameter(46, "OnSectionToggle", EventCallback.Factory.Create<string>(this, OnSectionToggle));
            panelsBuilder.AddComponentParameter(47, "IsEditMode", Session.Ui.IsEditMode);
            panelsBuilder.AddComponentParameter(48, "ActiveFieldKey", Session.Ui.ActiveFieldKey);
            panelsBuilder.CloseComponent();
        };

        RenderFragment uiContextContent = uiContextBuilder =>
        {
            uiContextBuilder.OpenComponent<CascadingValue<EffectiveConfigUiContext>>(38);
            uiContextBuilder.AddComponentParameter(39, "Value", _uiContext);
            uiContextBuilder.AddComponentParameter(40, "ChildContent", panelsContent);
            uiContextBuilder.CloseComponent();
        };

        builder.OpenComponent<CascadingValue<IEffectiveConfigEditSession>>(35);
        builder.AddComponentParameter(36, "Value", Session);
        builder.AddComponentParameter(37, "ChildContent", uiContextContent);
        builder.CloseComponent();
        builder.AddMarkupContent(49, "\n    ");

        builder.OpenComponent<EffectiveConfigSaveFlow>(50);
        builder.AddComponentParameter(51, "ShowModal", _showSaveModal);
        builder.AddComponentParameter(52, "PendingChanges", Session.Draft.PendingChanges);
        builder.AddComponentParameter(53, "Status", Status);
        builder.AddComponentParameter(54, "Session", Session);
        builder.AddComponentParameter(55, "OnClose", EventCallback.Factory.Create(this, CloseSaveModal));
        builder.AddComponentParameter(56, "OnRevertedNotify", EventCallback.Factory.Create(this, OnRevertedFromSaveModal));
        builder.AddComponentParameter(57, "OnSaveCompleted", EventCallback.Factory.Create(this, OnSaveCompleted));
        builder.AddComponentParameter(58, "OnContinueEditingAfterSavedFailure", EventCallback.Factory.Create(this, ContinueEditingAfterSavedFailureAsync));
        builder.AddComponentParameter(59, "OnCloseAndEndEdit", EventCallback.Factory.Create(this, CloseSaveModalAndEndEdit));
        builder.CloseComponent();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Session changes made elsewhere trigger a re-render. Dispose removes this handler;
        // without that, the session would keep calling into a disposed component.
        Session.Changed += HandleSessionChanged;

        _uiContext = new EffectiveConfigUiContext
        {
            RequestOptionHelpAsync = HandleOptionHelpRequested,
            RequestReadonlyPopoverAsync = HandleReadonlyBadgeClicked,
            ScheduleReadonlyPopoverCloseAsync = () =>
            {
                // Does nothing until the popover controller reference has been captured.
                _readonlyPopoverControllerRef?.ScheduleCloseFromBadgeLeave();
                return Task.CompletedTask;
            },
            ActivateFieldAsync = fieldKey =>
            {
                ActivateField(fieldKey);
                return Task.CompletedTask;
            },
            DeactivateFieldAsync = () =>
            {
                Session.Ui.DeactivateField();
                // Re-rendering through InvokeAsync keeps the render on the component's dispatcher
                // even when the delegate is called from outside it.
                return InvokeAsync(StateHasChanged);
            },
            CommitFieldAsync = args =>
            {
                HandleFieldEditCommitted(args);
                return Task.CompletedTask;
            },
            RevertFieldAsync = (sectionId, optionName) =>
            {
                // The cross-option issues are recomputed after the revert, so they describe only
                // the changes still pending.
                Session.Draft.RevertChange(sectionId, optionName);
                RunCrossOptionEvaluator();
                return InvokeAsync(StateHasChanged);
            }
        };
    }

    private void HandleSessionChanged()
    {
        // The returned task is not awaited. The handler only queues a re-render on the dispatcher.
        InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        Session.Changed -= HandleSessionChanged;
    }

    private async Task OnSearchTermChanged(string value)
    {
        _searchTerm = value ?? "";
        await InvokeAsync(StateHasChanged);
    }

    private void CloseOptionHelp()
    {
        _showOptionHelp = false;
        StateHasChanged();
    }

    private async Task HandleOptionHelpRequested(ConfigOptionHelpRequestEventArgs args)
    {
        // A mouse leave schedules a close only if it comes from the label whose help is showing.
        // For example, if help is anchored to label X, a leave from label Y still re-renders but
        // leaves X's popover open.
        if (args.IsLabelMouseLeave)
        {
            if (args.AnchorId == _optionHelpAnchorId)
            {
                _optionHelpControllerRef?.ScheduleCloseFromLabelLeave();
            }

            await InvokeAsync(StateHasChanged);
            return;
        }

        // Entering a label first cancels any pending close, then swaps in the new key, title and
        // anchor.
        _optionHelpControllerRef?.CancelCloseFromLabelEnter();

        _optionHelpKey = args.HelpKey;
        _optionHelpTitle = args.OptionLabel;
        _optionHelpAnchorId = args.AnchorId;
        _showOptionHelp = true;
        await InvokeAsync(StateHasChanged);
    }

    private void CloseReadonlyPopover()
    {
        _showReadonlyPopover = false;
        StateHasChanged();
    }

    private async Task HandleReadonlyBadgeClicked(ReadonlyBadgeClickedEventArgs args)
    {
        // As with option help, any scheduled close is cancelled before the popover is pointed at
        // the new badge.
        _readonlyPopoverControllerRef?.CancelCloseFromBadgeEnter();

        _readonlyPopoverAnchorId = args.AnchorId;
        _readonlyPopoverSource = args.Source;
        _readonlyPopoverOptionName = args.OptionName;
        _readonlyPopoverValue = args.Value;
        _showReadonlyPopover = true;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Flips the section's membership in the open set; ids are never validated against the current
    /// views.
    /// </summary>
    private void OnSectionToggle(string id)
    {
        if (_openPanels.Contains(id))
        {
            _openPanels.Remove(id);
        }
        else
        {
            _openPanels.Add(id);
        }

        StateHasChanged();
    }

    private void ExpandAll()
    {
        // Adding ids that are already present has no effect because the collection is a set.
        // CollapseAll, in contrast, clears every id, including ids not among the current views.
        var views = EffectiveConfigViews.GetViewsForContext(Context);

        foreach (var view in views)
        {
            _openPanels.Add(view.SectionId);
        }

        StateHasChanged();
    }

    private void CollapseAll()
    {
        _openPanels.Clear();
        StateHasChanged();
    }

    private void EnterEditMode()
    {
        Session.Ui.EnterEditMode();
        // Validation runs immediately, so cross-option issues for changes already in the draft
        // show as soon as edit mode starts.
        RefreshCrossOptionAfterEnteringEditMode();
        StateHasChanged();
    }

    private async Task ExitEditModeWithConfirmAsync()
    {
        // A confirmation is asked for only when pending changes exist; with none, edit mode ends
        // at once.
        if (Session.Draft.PendingChanges.Count > 0)
        {
            var module = await JSRuntime.InvokeAsyncSafe<IJSObjectReference>("import", CancellationToken.None, "./js/dialog.js");

            // If the dialog module cannot be loaded, the method returns and edit mode and the
            // draft stay as they are.
            if (module == null)
                return;

            try
            {
                var confirmed = await module.InvokeAsyncSafe<bool>(
                    "confirmMessage",
                    "Discard unsaved changes and exit edit mode?"
                );

                // If the user declines, nothing is discarded; the finally block still disposes the
                // module.
                if (!confirmed)
                    return;
            }
            finally
            {
                await module.DisposeAsyncSafe();
            }
        }

        // The draft is discarded before leaving edit mode, so no pending changes remain once edit
        // mode ends.
        Session.Draft.DiscardAllDraft();
        Session.Ui.ExitEditMode();
        StateHasChanged();
    }

    private void DeactivateActiveFieldIfClicked()
    {
        // Both guards skip the re-render when there is nothing to deactivate.
        if (!Session.Ui.IsEditMode)
            return;

        if (Session.Ui.ActiveFieldKey == null)
            return;

        Session.Ui.DeactivateField();
        StateHasChanged();
    }

    /// <summary>
    /// Activates the given field for editing.
    /// </summary>
    /// <param name="fieldKey">Indicates the field key.</param>
    private void ActivateField(string fieldKey)
    {
        Session.Ui.ActivateField(fieldKey);
        StateHasChanged();
    }

    private void HandleFieldEditCommitted(EffectiveConfigEditCommittedArgs args)
    {
        // Steps run in order: record the change, close the field, re-run cross-option validation
        // on the updated draft, then render.
        Session.Draft.TrackCommit(args);
        Session.Ui.DeactivateField();
        RunCrossOptionEvaluator();
        StateHasChanged();
    }

    private void RunCrossOptionEvaluator()
    {
        // Only PendingOptionChange entries reach the validator; OfType drops any other kind of
        // pending change.
        var pendingOptions = Session.Draft.PendingChanges.OfType<PendingOptionChange>().ToList();
        var issues = CrossOptionValidation.Validate(Status, pendingOptions);
        Session.Draft.SetCrossOptionIssues(issues);
    }

    private void RefreshCrossOptionAfterEnteringEditMode()
    {
        // The validator receives Status, so validation is skipped while no status is set.
        if (Status == null)
        {
            return;
        }

        RunCrossOptionEvaluator();
    }

    private void OnRevertedFromSaveModal()
    {
        RunCrossOptionEvaluator();
        StateHasChanged();
    }

    private void OpenSaveModal()
    {
        var hasPending = Session.Draft.PendingChanges.Count > 0;
        // The modal opens when there are pending changes or validation messages. When both counts
        // are zero, the click does nothing.
        var hasErrors = Session.Draft.GetValidationSummary().Count > 0;

        if (!hasPending && !hasErrors)
            return;


        _showSaveModal = true;
        StateHasChanged();
    }

    private void CloseSaveModal()
    {
        _showSaveModal = false;
        StateHasChanged();
    }

    /// <summary>
    /// Discards the draft, leaves edit mode, and awaits the parent's save-completed callback. It
    /// then re-enters edit mode, so validation runs against whatever Status holds after the parent
    /// has handled the callback.
    /// </summary>
    private async Task ContinueEditingAfterSavedFailureAsync()
    {
        _showSaveModal = false;
        Session.Draft.DiscardAllDraft();
        Session.Ui.ExitEditMode();
        await OnSaveCompleted.InvokeAsync();
        Session.Ui.EnterEditMode();
        RefreshCrossOptionAfterEnteringEditMode();
        StateHasChanged();
    }

    /// <summary>
    /// Ends editing without a confirmation prompt, discarding every pending change in the draft.
    /// </summary>
    private void CloseSaveModalAndEndEdit()
    {
        _showSaveModal = false;
        Session.Draft.DiscardAllDraft();
        Session.Ui.ExitEditMode();
        StateHasChanged();
    }
}
