/*
 * Blazor server page that shows the DNS-record directives of the effective dnsmasq configuration
 * as filterable tables. It lets the user add, edit or delete them through per-family editor
 * components, and edit the mx-target, localmx and selfmx defaults. Status comes from
 * IStatusClient, IDnsRecordsPageProjectionService turns it into rows, and every change goes
 * through IEffectiveConfigPageEditor on fields of the "dns-records" context. After a change the
 * page refetches the status, rebuilds the rows and resyncs the MX drafts, in that order. The
 * render tree is built by hand, with each helper wrapped in a region so its sequence numbers can
 * restart at zero. A JavaScript scroll-cue module is imported after the first render, updated
 * after every later render and released on disposal.
 */
using DnsmasqWebUI.Components.DnsRecords;
using DnsmasqWebUI.Components.DnsRecords.Editors;
using DnsmasqWebUI.Components.EffectiveConfig;
using DnsmasqWebUI.Components.Shared;
using DnsmasqWebUI.Extensions.Interop;
using DnsmasqWebUI.Infrastructure.Client.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.UI.Notifications.Abstractions;
using DnsmasqWebUI.Models.Config;
using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.DnsRecords;
using DnsmasqWebUI.Models.Ui;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;

namespace DnsmasqWebUI.Components.Pages;

/// <summary>
/// Routable page that runs interactively on the server, so its event handlers and state live in the
/// server circuit. The render mode comes from the private nested attribute below.
/// </summary>
[Route("/dns-records")]
[InteractiveServerRenderMode]
public class DnsRecords : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Text handed to the SectionHelpButton in the MX defaults header.
    /// </summary>
    private const string MxDefaultsSectionHelpText =
        "mx-target sets the default mail exchanger host for local MX records. localmx and selfmx adjust how dnsmasq generates MX when you use mx-host or local mail routing. You can change these in Effective configuration as well; both views edit the same options.";

    /// <summary>
    /// Text handed to the SectionHelpButton in the structured records header.
    /// </summary>
    private const string StructuredRecordsSectionHelpText =
        "Each row is one effective-config line for a DNS directive (cname, host-record, srv-host, etc.). Summary is a readable preview; the raw line is the exact value dnsmasq will use. Source shows which file supplied the line and whether the app can rewrite it. Status lists syntax checks and page-local warnings (e.g. duplicate or conflicting names). Use the table scroll region (keyboard-focusable) when columns overflow; edge cues indicate more content horizontally.";

    /// <summary>
    /// Valueless attribute name stamped on every element built here; the same attribute appears
    /// inside each static markup string. Any new element or markup needs it too, or the page's
    /// styling will not match it.
    /// </summary>
    private const string CssScope = "b-eqm1erts2b";

    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private IOptions<ApplicationOptions> AppOptions { get; set; } = default!;
    /// <summary>
    /// Gives the codec for an option name; its Serialize turns an edited row back into the raw
    /// option line that is stored.
    /// </summary>
    [Inject] private IDnsRecordDirectiveCodecProvider DnsRecordCodecs { get; set; } = default!;
    /// <summary>
    /// Builds rows from the status, filters them by the query, and maps occurrence ids to positions
    /// in an option's current value list.
    /// </summary>
    [Inject] private IDnsRecordsPageProjectionService DnsRecordsProjection { get; set; } = default!;
    /// <summary>
    /// Holds the pending edits. Every write on this page goes through it, addressed by
    /// Field("dns-records", optionName).
    /// </summary>
    [Inject] private IEffectiveConfigPageEditor PageEditor { get; set; } = default!;
    /// <summary>
    /// Fetched once on load and again after every save, delete or MX apply.
    /// </summary>
    [Inject] private IStatusClient StatusClient { get; set; } = default!;
    [Inject] private INotificationService NotificationService { get; set; } = default!;

    /// <summary>
    /// Null until the first successful load. While it is null the page shows the loading
    /// placeholder, and save, delete and apply return early.
    /// </summary>
    private DnsmasqServiceStatus? _status;
    /// <summary>
    /// Full unfiltered row list, replaced by RebuildRows. Filtering is applied anew on each read of
    /// VisibleRows.
    /// </summary>
    private IReadOnlyList<DnsRecordRow> _allRows = Array.Empty<DnsRecordRow>();
    /// <summary>
    /// Starting query shows every family, every source file and read-only rows, and hides nothing
    /// for lack of issues.
    /// </summary>
    private DnsRecordsQueryState _query = new(
        Search: "",
        UiFamily: DnsRecordsUiFamily.All,
        SourcePathFilter: null,
        ShowReadOnly: true,
        OnlyWithIssues: false);

    private GroupedSelectDropdown<string>? _fileFilterDropdown;
    /// <summary>
    /// Null until the import after the first render returns a module. It is set back to null before
    /// disposal, so cleanup runs at most once.
    /// </summary>
    private IJSObjectReference? _dnsRecordsTableScrollCueModule;
    /// <summary>
    /// Kept apart from _query and merged into it in VisibleRows. An empty or whitespace value means
    /// no file filter.
    /// </summary>
    private string _sourceFileFilter = "";

    /// <summary>
    /// The editor state uses three fields. Each Open method sets one of them and clears the other
    /// two, so at most one is non-null. All three null means the editor panel is closed.
    /// </summary>
    private DnsRecordRow? _editExisting;
    private DnsRecordFamily? _addCommonFamily;
    private string? _addAdvancedOption;

    /// <summary>
    /// Local copies of the MX options, changed by the inputs. SyncMxDraftsFromStatus overwrites
    /// them from the status, which discards any unsaved edits.
    /// </summary>
    private string _mxTargetDraft = "";
    private bool _localmxDraft;
    private bool _selfmxDraft;
    /// <summary>
    /// The read-only flags start true, so the MX controls stay disabled until a status has been
    /// read.
    /// </summary>
    private bool _mxTargetReadOnly = true;
    private bool _localmxReadOnly = true;
    private bool _selfmxReadOnly = true;
    private bool _mxDefaultsAllReadOnly = true;
    private string? _mxTargetTitle;
    /// <summary>
    /// Message from the last failed MX apply. Each new apply clears it first.
    /// </summary>
    private string? _mxDefaultsError;
    /// <summary>
    /// Banner text for a failed save or delete. It is cleared when an editor opens or a save or
    /// delete starts.
    /// </summary>
    private string? _recordsError;

    private string AppTitle => AppOptions.Value.EffectiveTitle;

    /// <summary>
    /// Supplies the interactive server render mode to the page through the attribute above.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }

    /// <summary>
    /// Order here is the order of the category chip buttons; each value becomes _query.UiFamily
    /// when clicked.
    /// </summary>
    private static readonly (string Label, DnsRecordsUiFamily Value)[] UiFamilyChips =
    [
        ("All", DnsRecordsUiFamily.All),
        ("CNAME", DnsRecordsUiFamily.Cname),
        ("Host", DnsRecordsUiFamily.HostRecord),
        ("TXT", DnsRecordsUiFamily.Txt),
        ("PTR", DnsRecordsUiFamily.Ptr),
        ("MX", DnsRecordsUiFamily.Mx),
        ("SRV", DnsRecordsUiFamily.Srv),
        ("Advanced", DnsRecordsUiFamily.Advanced)
    ];

    /// <summary>
    /// Rebuilt on each read from all rows, not the visible ones. The file options therefore stay
    /// the same while search, chips or checkboxes change.
    /// </summary>
    private DnsRecordsFileFilterBuilder FileFilterBuilder =>
        new(_allRows, _status?.ManagedFilePath);

    /// <summary>
    /// True when any of the three editor fields is set.
    /// </summary>
    private bool EditorOpen => _editExisting is not null
        || _addCommonFamily is not null
        || _addAdvancedOption is not null;

    /// <summary>
    /// Recomputed on every read. The file filter is trimmed before it is merged into the query, so
    /// " a.conf " filters on "a.conf" and a blank value becomes null.
    /// </summary>
    private IReadOnlyList<DnsRecordRow> VisibleRows =>
        DnsRecordsProjection.FilterRows(_allRows, _query with
        {
            SourcePathFilter = string.IsNullOrWhiteSpace(_sourceFileFilter) ? null : _sourceFileFilter.Trim()
        });

    /// <summary>
    /// Each read filters again. The structured section reads this and AdvancedRows more than once
    /// per render.
    /// </summary>
    private List<DnsRecordRow> CommonRows =>
        VisibleRows.Where(r => !r.Family.IsAdvancedFamily()).ToList();

    private List<DnsRecordRow> AdvancedRows =>
        VisibleRows.Where(r => r.Family.IsAdvancedFamily()).ToList();

    /// <summary>
    /// True for every chip except Advanced. Narrowing to one family within the section happens in
    /// FilterRows through _query.UiFamily.
    /// </summary>
    private bool ShowCommonSection =>
        _query.UiFamily is DnsRecordsUiFamily.All or DnsRecordsUiFamily.Cname or DnsRecordsUiFamily.HostRecord
            or DnsRecordsUiFamily.Txt or DnsRecordsUiFamily.Ptr or DnsRecordsUiFamily.Mx or DnsRecordsUiFamily.Srv;

    /// <summary>
    /// The advanced table is shown only for the All and Advanced chips.
    /// </summary>
    private bool ShowAdvancedSection => _query.UiFamily is DnsRecordsUiFamily.All or DnsRecordsUiFamily.Advanced;

    /// <summary>
    /// Sequence numbers must stay fixed per call site for diffing to work. Each section goes
    /// through AddRegion so its own numbering can restart at 0 without clashing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, "DNS records | ");
            title.AddContent(3, AppTitle);
        }));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "dns-records-page");
        builder.AddAttribute(6, CssScope);
        builder.AddMarkupContent(7, "<h1 class=\"page-title\" b-eqm1erts2b>DNS Records</h1>");
        // The placeholder stays for as long as the status is null, including after a failed first
        // load.
        if (_status is null)
        {
            builder.AddMarkupContent(8, "<p class=\"d-flex align-items-center gap-2\" b-eqm1erts2b><span class=\"spinner-border spinner-border-sm\" role=\"status\" aria-hidden=\"true\" b-eqm1erts2b></span> Loading...</p>");
        }
        else
        {
            AddRegion(builder, 9, BuildServiceWarning);
            AddRegion(builder, 10, BuildEffectiveConfigSection);
            AddRegion(builder, 11, BuildMxDefaultsSection);
            AddRegion(builder, 12, BuildStructuredRecordsSection);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// A region gives the helper its own sequence-number space, so helpers can number from 0 and be
    /// called from any position.
    /// </summary>
    private static void AddRegion(RenderTreeBuilder builder, int sequence, Action<RenderTreeBuilder> build)
    {
        builder.OpenRegion(sequence);
        build(builder);
        builder.CloseRegion();
    }

    /// <summary>
    /// Heading row with a help button, wrapped in a region for the same numbering reason as
    /// AddRegion.
    /// </summary>
    private static void AddSectionHeader(RenderTreeBuilder builder, int sequence, string title, string helpText)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex align-items-center justify-content-between flex-wrap gap-2 mb-2");
        builder.AddAttribute(2, CssScope);
        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "class", "page-section-title mb-0");
        builder.AddAttribute(5, CssScope);
        builder.AddContent(6, title);
        builder.CloseElement();
        builder.OpenComponent<SectionHelpButton>(7);
        builder.AddComponentParameter(8, "HelpText", helpText);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The status is dereferenced directly because this is called only from the non-null branch of
    /// BuildRenderTree. The warning appears only for "inactive" or "unknown"; any other state, such
    /// as "active", renders nothing.
    /// </summary>
    private void BuildServiceWarning(RenderTreeBuilder builder)
    {
        var serviceState = _status!.DnsmasqStatus;
        if (serviceState != "inactive" && serviceState != "unknown")
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "alert alert-warning");
        builder.AddAttribute(2, CssScope);
        builder.AddContent(3, "Dnsmasq service appears to be ");
        builder.OpenElement(4, "strong");
        builder.AddAttribute(5, CssScope);
        builder.AddContent(6, serviceState);
        builder.CloseElement();
        builder.AddContent(7, ". Save may not apply until the service is running.");
        builder.CloseElement();
    }

    private void BuildEffectiveConfigSection(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "page-section");
        builder.AddAttribute(2, CssScope);
        builder.AddMarkupContent(3, "<h2 class=\"page-section-title\" b-eqm1erts2b>Effective configuration</h2>");
        builder.AddMarkupContent(4, "<p class=\"text-muted small mb-3\" b-eqm1erts2b>Start here for <strong b-eqm1erts2b>save, revert, and validation</strong>—the same pending-change flow as <strong b-eqm1erts2b>Hosts</strong> and <strong b-eqm1erts2b>Resolver policy</strong>. Structured editors below are shortcuts; they update the same effective options shown above.</p>");
        // The embedded editor shares PageEditor with this page. After it saves, RefreshStatusAsync
        // reloads the status so the tables and MX drafts match it.
        builder.OpenComponent<EffectiveConfigSection>(5);
        builder.AddComponentParameter(6, "Status", _status);
        builder.AddComponentParameter(7, "Context", EffectiveConfigContext.DnsRecords);
        builder.AddComponentParameter(8, "ShowSearchBox", true);
        builder.AddComponentParameter(9, "OnSaveCompleted", EventCallback.Factory.Create(this, RefreshStatusAsync));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Quick editor for the three MX options. Inputs change only the drafts; nothing is written
    /// until Apply MX defaults is clicked.
    /// </summary>
    private void BuildMxDefaultsSection(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "page-section");
        builder.AddAttribute(2, CssScope);
        AddSectionHeader(builder, 3, "MX defaults", MxDefaultsSectionHelpText);
        builder.AddMarkupContent(4, "<p class=\"text-muted small\" b-eqm1erts2b>Quick access to <code b-eqm1erts2b>mx-target</code>, <code b-eqm1erts2b>localmx</code>, and <code b-eqm1erts2b>selfmx</code>. These also appear in <strong b-eqm1erts2b>Effective configuration</strong>; use either surface. They affect how <code b-eqm1erts2b>mx-host</code> and local mail exchanger behaviour work.</p>");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "row g-2 align-items-end dns-mx-defaults");
        builder.AddAttribute(7, CssScope);

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "col-md-4");
        builder.AddAttribute(10, CssScope);
        builder.AddMarkupContent(11, "<label class=\"form-label small mb-0\" for=\"mx-target-input\" b-eqm1erts2b>mx-target</label>");
        builder.OpenElement(12, "input");
        builder.AddAttribute(13, "id", "mx-target-input");
        builder.AddAttribute(14, "class", "form-control form-control-sm");
        // Each control is disabled on its own when the source of its option is read-only.
        builder.AddAttribute(15, "disabled", _mxTargetReadOnly);
        builder.AddAttribute(16, "title", _mxTargetTitle);
        builder.AddAttribute(17, "value", BindConverter.FormatValue(_mxTargetDraft));
        // Binder updates the draft on every keystroke. SetUpdatesAttributeName tells the renderer
        // that this event changes "value", so it does not overwrite what the user is typing.
        builder.AddAttribute(18, "oninput", EventCallback.Factory.CreateBinder(this, (string? value) => _mxTargetDraft = value!, _mxTargetDraft));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(19, CssScope);
        builder.CloseElement();
        builder.CloseElement();

        AddMxCheckbox(builder, 20, "localmx-check", "localmx", _localmxReadOnly, _localmxDraft, value => _localmxDraft = value);
        AddMxCheckbox(builder, 21, "selfmx-check", "selfmx", _selfmxReadOnly, _selfmxDraft, value => _selfmxDraft = value);

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "col-md-3");
        builder.AddAttribute(24, CssScope);
        builder.OpenElement(25, "button");
        builder.AddAttribute(26, "type", "button");
        builder.AddAttribute(27, "class", "btn btn-sm btn-primary");
        builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyMxDefaultsAsync));
        // The button is disabled only when all three options are read-only; otherwise apply writes
        // just the editable ones.
        builder.AddAttribute(29, "disabled", _mxDefaultsAllReadOnly);
        builder.AddAttribute(30, CssScope);
        builder.AddContent(31, "Apply MX defaults");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // The error paragraph appears only after a failed apply and stays until the next apply
        // clears it.
        if (_mxDefaultsError is not null)
        {
            builder.OpenElement(32, "p");
            builder.AddAttribute(33, "class", "text-danger small mt-2 mb-0");
            builder.AddAttribute(34, CssScope);
            builder.AddContent(35, _mxDefaultsError);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Bound checkbox in its own region so it can number from 0. The binder hands the new bool to
    /// setValue, which writes the matching draft field.
    /// </summary>
    private void AddMxCheckbox(
        RenderTreeBuilder builder,
        int sequence,
        string id,
        string label,
        bool readOnly,
        bool value,
        Action<bool> setValue)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-md-2 form-check");
        builder.AddAttribute(2, CssScope);
        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "id", id);
        builder.AddAttribute(5, "type", "checkbox");
        builder.AddAttribute(6, "class", "form-check-input");
        builder.AddAttribute(7, "disabled", readOnly);
        builder.AddAttribute(8, "checked", BindConverter.FormatValue(value));
        builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
        builder.SetUpdatesAttributeName("checked");
        builder.AddAttribute(10, CssScope);
        builder.CloseElement();
        builder.OpenElement(11, "label");
        builder.AddAttribute(12, "class", "form-check-label small");
        builder.AddAttribute(13, "for", id);
        builder.AddAttribute(14, CssScope);
        builder.AddContent(15, label);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders the banner, toolbar, chips, add buttons, the editor panel when open, then the common
    /// and advanced tables as the chip allows.
    /// </summary>
    private void BuildStructuredRecordsSection(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "page-section");
        builder.AddAttribute(2, CssScope);
        AddSectionHeader(builder, 3, "Structured records", StructuredRecordsSectionHelpText);
        builder.AddMarkupContent(4, "<p class=\"text-muted small mb-3\" b-eqm1erts2b>Filter and edit multi-value DNS directives with plain-language summaries. Use category chips to narrow the view; on narrow screens, use the table’s horizontal scroll cues. Prefer <strong b-eqm1erts2b>Effective configuration</strong> for options that do not need a specialized form.</p>");

        if (_recordsError is not null)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "alert alert-danger py-2 mb-3");
            builder.AddAttribute(7, CssScope);
            builder.AddContent(8, _recordsError);
            builder.CloseElement();
        }

        AddRegion(builder, 9, BuildToolbar);
        AddRegion(builder, 10, BuildFamilyChips);
        AddRegion(builder, 11, BuildAddButtons);

        // The editor panel sits above the tables, so opening an add or edit pushes the tables
        // down.
        if (EditorOpen)
        {
            AddRegion(builder, 12, BuildEditorPanel);
        }

        if (ShowCommonSection)
        {
            builder.AddMarkupContent(13, "<h3 class=\"h6 text-muted mb-2\" b-eqm1erts2b>Common records</h3>");
            AddRecordsTable(builder, 14, "dns-common-table", "Common DNS record lines for scanning and editing", CommonRows);
        }

        if (ShowAdvancedSection)
        {
            builder.AddMarkupContent(15, "<h3 class=\"h6 text-muted mb-2 mt-4\" b-eqm1erts2b>Advanced records</h3>");
            builder.AddMarkupContent(16, "<p class=\"small text-muted\" b-eqm1erts2b>Templates for less common directives. Each row still maps to a single dnsmasq option line.</p>");
            AddRecordsTable(builder, 17, "dns-advanced-table", "Advanced DNS record lines for scanning and editing", AdvancedRows);
        }

        // The empty message appears only when both sections are visible (the All chip), both are
        // empty, and no search, file, read-only or warnings filter is active. A filtered-to-nothing
        // view shows no message, since it would wrongly say the configuration is empty.
        if (CommonRows.Count == 0 && ShowCommonSection
            && AdvancedRows.Count == 0 && ShowAdvancedSection
            && _query.ShowReadOnly && !_query.OnlyWithIssues
            && string.IsNullOrWhiteSpace(_query.Search)
            && string.IsNullOrWhiteSpace(_sourceFileFilter))
        {
            builder.AddMarkupContent(18, "<p class=\"text-muted small\" b-eqm1erts2b>No DNS record lines in effective configuration.</p>");
        }

        builder.CloseElement();
    }

    private void BuildToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "app-page-controls-bar d-flex justify-content-between align-items-center mb-3 flex-wrap gap-2");
        builder.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnToolbarKeyDown));
        builder.AddAttribute(3, CssScope);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "app-page-toolbar-fields flex-grow-1");
        builder.AddAttribute(6, CssScope);
        builder.AddMarkupContent(7, "<label class=\"visually-hidden\" for=\"dns-records-search\" b-eqm1erts2b>Search DNS records</label>");
        builder.OpenElement(8, "input");
        builder.AddAttribute(9, "id", "dns-records-search");
        builder.AddAttribute(10, "type", "search");
        builder.AddAttribute(11, "class", "form-control form-control-sm app-page-toolbar-search");
        builder.AddAttribute(12, "placeholder", "Search names, values, summary, file path…");
        builder.AddAttribute(13, "value", _query.Search);
        builder.AddAttribute(14, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchInput));
        builder.AddAttribute(15, CssScope);
        builder.CloseElement();

        builder.AddMarkupContent(16, "<label class=\"visually-hidden\" for=\"dns-file-filter-trigger\" b-eqm1erts2b>Config file</label>");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "app-page-file-filter-wrap");
        builder.AddAttribute(19, CssScope);
        builder.OpenComponent<GroupedSelectDropdown<string>>(20);
        builder.AddComponentParameter(21, "Builder", FileFilterBuilder);
        builder.AddComponentParameter(22, "TriggerId", "dns-file-filter-trigger");
        builder.AddComponentParameter(23, "MenuId", "dns-file-filter-menu");
        builder.AddComponentParameter(24, "TriggerClass", "hosts-toolbar-file-filter");
        builder.AddComponentParameter(25, "Value", _sourceFileFilter);
        builder.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
        {
            _sourceFileFilter = value;
            OnSourceFileFilterChangedAfterBind();
        }));
        builder.AddAttribute(27, "OptionTemplate", (RenderFragment<GroupedSelectOptionSelectContext<string>>)BuildFileFilterOption);
        builder.AddComponentReferenceCapture(28, component => _fileFilterDropdown = (GroupedSelectDropdown<string>)component);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "d-flex flex-wrap gap-3 align-items-center");
        builder.AddAttribute(31, CssScope);
        AddFilterCheckbox(builder, 32, "dns-show-ro", "Show read-only", _query.ShowReadOnly, OnShowReadOnlyChanged);
        AddFilterCheckbox(builder, 33, "dns-only-issues", "Only warnings", _query.OnlyWithIssues, OnOnlyIssuesChanged);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Option markup for the file dropdown. It shows Title when present and falls back to Label,
    /// and adds a count badge only when Count has a value.
    /// </summary>
    private RenderFragment BuildFileFilterOption(GroupedSelectOptionSelectContext<string> ctx) => optionBuilder =>
    {
        var text = ctx.Option.Title ?? ctx.Option.Label;
        optionBuilder.OpenElement(0, "button");
        optionBuilder.AddAttribute(1, "type", "button");
        // For an unselected option the null concatenates to nothing, leaving just the base class
        // and a trailing space.
        optionBuilder.AddAttribute(2, "class", "hosts-file-filter-option " + (ctx.IsSelected ? "hosts-file-filter-option--active" : null));
        optionBuilder.AddAttribute(3, "role", "option");
        optionBuilder.AddAttribute(4, "aria-selected", ctx.IsSelected ? "true" : "false");
        optionBuilder.AddAttribute(5, "title", text);
        optionBuilder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ctx.OnSelect));
        optionBuilder.AddAttribute(7, CssScope);
        optionBuilder.OpenElement(8, "span");
        optionBuilder.AddAttribute(9, "class", "hosts-file-filter-option-main hosts-file-filter-option-path");
        optionBuilder.AddAttribute(10, "title", text);
        optionBuilder.AddAttribute(11, CssScope);
        optionBuilder.AddContent(12, text);
        optionBuilder.CloseElement();
        if (ctx.Option.Count.HasValue)
        {
            optionBuilder.OpenElement(13, "span");
            optionBuilder.AddAttribute(14, "class", "hosts-file-filter-count");
            optionBuilder.AddAttribute(15, CssScope);
            optionBuilder.AddContent(16, ctx.Option.Count);
            optionBuilder.CloseElement();
        }

        optionBuilder.CloseElement();
    };

    /// <summary>
    /// Unlike the MX checkboxes this one is unbound. The handlers read ChangeEventArgs.Value
    /// themselves and store the result in _query.
    /// </summary>
    private void AddFilterCheckbox(
        RenderTreeBuilder builder,
        int sequence,
        string id,
        string label,
        bool isChecked,
        Action<ChangeEventArgs> onChange)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-check mb-0");
        builder.AddAttribute(2, CssScope);
        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "class", "form-check-input");
        builder.AddAttribute(5, "type", "checkbox");
        builder.AddAttribute(6, "id", id);
        builder.AddAttribute(7, "checked", isChecked);
        builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
        builder.AddAttribute(9, CssScope);
        builder.CloseElement();
        builder.OpenElement(10, "label");
        builder.AddAttribute(11, "class", "form-check-label small");
        builder.AddAttribute(12, "for", id);
        builder.AddAttribute(13, CssScope);
        builder.AddContent(14, label);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void BuildFamilyChips(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "page-chips dns-record-chips mb-3");
        builder.AddAttribute(2, "role", "group");
        builder.AddAttribute(3, "aria-label", "Record category");
        builder.AddAttribute(4, CssScope);
        // Every iteration reuses the same sequence numbers, which is allowed inside a loop. The
        // foreach variable is fresh per iteration, so each lambda sets its own chip's family.
        foreach (var chip in UiFamilyChips)
        {
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "type", "button");
            // Only the chip equal to the current UiFamily gets the "active" class.
            builder.AddAttribute(7, "class", "page-chip " + (chip.Value == _query.UiFamily ? "active" : null));
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetUiFamily(chip.Value)));
            builder.AddAttribute(9, CssScope);
            builder.AddContent(10, chip.Label);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Six fixed buttons open the common editors. The Advanced type list is built from
    /// DnsRecordAdvancedTemplates.All and opened by Bootstrap's data-bs-toggle attribute, not by
    /// this component.
    /// </summary>
    private void BuildAddButtons(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mb-2 d-flex flex-wrap gap-1");
        builder.AddAttribute(2, CssScope);
        builder.AddMarkupContent(3, "<span class=\"small text-muted align-self-center me-1\" b-eqm1erts2b>Add:</span>");
        AddCommonAddButton(builder, 4, "CNAME", DnsRecordFamily.Cname);
        AddCommonAddButton(builder, 5, "host-record", DnsRecordFamily.HostRecord);
        AddCommonAddButton(builder, 6, "TXT", DnsRecordFamily.Txt);
        AddCommonAddButton(builder, 7, "PTR", DnsRecordFamily.Ptr);
        AddCommonAddButton(builder, 8, "MX", DnsRecordFamily.Mx);
        AddCommonAddButton(builder, 9, "SRV", DnsRecordFamily.Srv);

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "dropdown d-inline-block");
        builder.AddAttribute(12, CssScope);
        builder.AddMarkupContent(13, "<button class=\"btn btn-sm btn-outline-secondary dropdown-toggle\" type=\"button\" data-bs-toggle=\"dropdown\" aria-expanded=\"false\" b-eqm1erts2b>Advanced type</button>");
        builder.OpenElement(14, "ul");
        builder.AddAttribute(15, "class", "dropdown-menu dropdown-menu-end");
        builder.AddAttribute(16, CssScope);
        foreach (var template in DnsRecordAdvancedTemplates.All)
        {
            builder.OpenElement(17, "li");
            builder.AddAttribute(18, CssScope);
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "type", "button");
            builder.AddAttribute(21, "class", "dropdown-item small");
            // Each item passes its template's option name, which later becomes the
            // AdvancedDnsRecordEditor's OptionName.
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAddAdvanced(template.OptionName)));
            builder.AddAttribute(23, CssScope);
            builder.AddContent(24, template.Title);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void AddCommonAddButton(RenderTreeBuilder builder, int sequence, string label, DnsRecordFamily family)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "btn btn-sm btn-outline-primary");
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAddCommon(family)));
        builder.AddAttribute(4, CssScope);
        builder.AddContent(5, label);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// True when adding that family or editing an existing row of that family.
    /// </summary>
    private bool IsEditorFor(DnsRecordFamily family) =>
        _addCommonFamily == family || _editExisting?.Family == family;

    /// <summary>
    /// The branches are tried in order and only the first match renders. For example, editing a Mx
    /// row skips the first four checks and renders MxRecordEditor. The last branch handles an
    /// advanced add, or an edit of a row whose family is advanced.
    /// </summary>
    private void BuildEditorPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dns-record-editor-panel border rounded p-3 mb-3 bg-light");
        builder.AddAttribute(2, CssScope);

        if (IsEditorFor(DnsRecordFamily.Cname))
        {
            AddCommonEditor<CnameRecordEditor>(builder, 3, DnsRecordFamily.Cname);
        }
        else if (IsEditorFor(DnsRecordFamily.HostRecord))
        {
            AddCommonEditor<HostRecordEditor>(builder, 4, DnsRecordFamily.HostRecord);
        }
        else if (IsEditorFor(DnsRecordFamily.Txt))
        {
            AddCommonEditor<TxtRecordEditor>(builder, 5, DnsRecordFamily.Txt);
        }
        else if (IsEditorFor(DnsRecordFamily.Ptr))
        {
            AddCommonEditor<PtrRecordEditor>(builder, 6, DnsRecordFamily.Ptr);
        }
        else if (IsEditorFor(DnsRecordFamily.Mx))
        {
            AddCommonEditor<MxRecordEditor>(builder, 7, DnsRecordFamily.Mx);
        }
        else if (IsEditorFor(DnsRecordFamily.Srv))
        {
            AddCommonEditor<SrvRecordEditor>(builder, 8, DnsRecordFamily.Srv);
        }
        else if (!string.IsNullOrEmpty(_addAdvancedOption)
                 || (_editExisting is not null && _editExisting.Family.IsAdvancedFamily()))
        {
            builder.OpenComponent<AdvancedDnsRecordEditor>(9);
            // When adding, the chosen template's option is used and Existing is null. When
            // editing, both come from the row.
            builder.AddComponentParameter(10, "OptionName", _addAdvancedOption ?? _editExisting!.OptionName);
            builder.AddComponentParameter(11, "Existing", _addAdvancedOption is not null ? null : _editExisting);
            builder.AddComponentParameter(12, "OnSave", EventCallback.Factory.Create<DnsRecordEditorResult>(this, OnEditorSaveAsync));
            builder.AddComponentParameter(13, "OnCancel", EventCallback.Factory.Create(this, CloseEditor));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void AddCommonEditor<TEditor>(RenderTreeBuilder builder, int sequence, DnsRecordFamily family)
        where TEditor : IComponent
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<TEditor>(0);
        // The row is passed only when it belongs to this editor's family, so an add opens the
        // editor empty.
        builder.AddComponentParameter(1, "Existing", _editExisting?.Family == family ? _editExisting : null);
        builder.AddComponentParameter(2, "OnSave", EventCallback.Factory.Create<DnsRecordEditorResult>(this, OnEditorSaveAsync));
        builder.AddComponentParameter(3, "OnCancel", EventCallback.Factory.Create(this, CloseEditor));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Both tables send edit and delete clicks back here, which opens the editor or removes the
    /// line.
    /// </summary>
    private void AddRecordsTable(
        RenderTreeBuilder builder,
        int sequence,
        string tableId,
        string caption,
        IReadOnlyList<DnsRecordRow> rows)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<DnsRecordsTable>(0);
        builder.AddComponentParameter(1, "TableId", tableId);
        builder.AddComponentParameter(2, "TableCaption", caption);
        builder.AddComponentParameter(3, "Rows", rows);
        builder.AddComponentParameter(4, "OnEditRow", EventCallback.Factory.Create<DnsRecordRow>(this, HandleEditRow));
        builder.AddComponentParameter(5, "OnDeleteRow", EventCallback.Factory.Create<DnsRecordRow>(this, HandleDeleteRowAsync));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The first render happens while this awaits, which is why BuildRenderTree copes with a null
    /// status.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadAsync();
    }

    /// <summary>
    /// A null input value is stored as an empty search.
    /// </summary>
    private void OnSearchInput(ChangeEventArgs e) => _query = _query with { Search = e.Value?.ToString() ?? "" };

    /// <summary>
    /// Any value that is not a boxed bool counts as unchecked.
    /// </summary>
    private void OnShowReadOnlyChanged(ChangeEventArgs e) => _query = _query with
    {
        ShowReadOnly = e.Value is bool b && b
    };

    private void OnOnlyIssuesChanged(ChangeEventArgs e) => _query = _query with
    {
        OnlyWithIssues = e.Value is bool b && b
    };

    /// <summary>
    /// Requests a render after the dropdown's ValueChanged has stored the new file filter.
    /// </summary>
    private void OnSourceFileFilterChangedAfterBind()
    {
        StateHasChanged();
    }

    /// <summary>
    /// Switching category also closes any open editor.
    /// </summary>
    private void SetUiFamily(DnsRecordsUiFamily f)
    {
        _query = _query with { UiFamily = f };
        CloseEditor();
    }

    /// <summary>
    /// Edit mode is ensured before the form opens. Clearing the other two fields keeps at most one
    /// editor active.
    /// </summary>
    private void OpenAddCommon(DnsRecordFamily family)
    {
        PageEditor.EnsureEditMode();
        _recordsError = null;
        _addCommonFamily = family;
        _addAdvancedOption = null;
        _editExisting = null;
    }

    private void OpenAddAdvanced(string optionName)
    {
        PageEditor.EnsureEditMode();
        _recordsError = null;
        _addAdvancedOption = optionName;
        _addCommonFamily = null;
        _editExisting = null;
    }

    /// <summary>
    /// Rows that are not editable are ignored, so no editor opens for read-only lines.
    /// </summary>
    private void OpenEdit(DnsRecordRow row)
    {
        if (!row.IsEditable)
        {
            return;
        }

        PageEditor.EnsureEditMode();
        _recordsError = null;
        _editExisting = row;
        _addCommonFamily = null;
        _addAdvancedOption = null;
    }

    private void CloseEditor()
    {
        _editExisting = null;
        _addCommonFamily = null;
        _addAdvancedOption = null;
    }

    private void HandleEditRow(DnsRecordRow row) => OpenEdit(row);

    private Task HandleDeleteRowAsync(DnsRecordRow row) => DeleteRowAsync(row);

    /// <summary>
    /// Serializes the edited row with its option's codec and reads the option's current effective
    /// values. A new row is appended. An existing row must be found by occurrence id, and the line
    /// at that index must still equal its RawValue. For example, with values ["a","b"], an
    /// occurrence at index 1 with RawValue "b" is replaced, but if the line now reads "c" the error
    /// is set and the editor stays open. On success the whole list is written back, the field is
    /// activated, the editor closes and the status is refreshed.
    /// </summary>
    private async Task OnEditorSaveAsync(DnsRecordEditorResult result)
    {
        if (_status is null)
        {
            return;
        }

        _recordsError = null;
        var codec = DnsRecordCodecs.Get(result.Row.OptionName);
        var newLine = codec.Serialize(result.Row);
        var field = PageEditor.Field("dns-records", result.Row.OptionName);
        // Earlier issues on this field are cleared before the new list is written.
        PageEditor.ClearFieldIssues(field);
        var values = PageEditor.GetEffectiveMultiValues(_status, field).ToList();

        if (result.IsNew)
        {
            values.Add(newLine);
        }
        else
        {
            // The bounds check and the exact ordinal text match guard against the list having
            // changed since the row was projected.
            if (TryLocateOccurrenceIndex(result.Row.OptionName, values, result.Row.OccurrenceId, out var idx)
                && idx >= 0
                && idx < values.Count
                && string.Equals(values[idx], result.Row.RawValue, StringComparison.Ordinal))
            {
                values[idx] = newLine;
            }
            else
            {
                _recordsError = "This DNS record changed while you were editing it. Reopen the editor and try again.";
                return;
            }
        }

        PageEditor.ReplaceMultiValues(_status, field, values);
        PageEditor.Activate(field);
        CloseEditor();
        await RefreshStatusAsync();
    }

    /// <summary>
    /// Uses the same occurrence lookup and text check as save, then removes that single line and
    /// writes the shortened list back. Rows that are not editable, or a missing status, cause an
    /// early return.
    /// </summary>
    private async Task DeleteRowAsync(DnsRecordRow row)
    {
        if (_status is null || !row.IsEditable)
        {
            return;
        }

        _recordsError = null;
        var field = PageEditor.Field("dns-records", row.OptionName);
        var values = PageEditor.GetEffectiveMultiValues(_status, field).ToList();
        if (TryLocateOccurrenceIndex(row.OptionName, values, row.OccurrenceId, out var idx)
            && idx >= 0
            && idx < values.Count
            && string.Equals(values[idx], row.RawValue, StringComparison.Ordinal))
        {
            values.RemoveAt(idx);
        }
        else
        {
            _recordsError = "This DNS record changed before it could be removed. Refresh the table and try again.";
            return;
        }

        PageEditor.ReplaceMultiValues(_status, field, values);
        CloseEditor();
        await RefreshStatusAsync();
    }

    /// <summary>
    /// Re-projects the option's occurrences over the current values and picks the one with the same
    /// id, compared ordinally. It returns that occurrence's EffectiveIndex, or -1 and false when
    /// none matches. Callers still check the bounds and the raw text.
    /// </summary>
    private bool TryLocateOccurrenceIndex(
        string optionName,
        IReadOnlyList<string> currentValues,
        string occurrenceId,
        out int index)
    {
        var occurrences = DnsRecordsProjection.ProjectOccurrences(_status!, optionName, currentValues);
        var target = occurrences.FirstOrDefault(p => string.Equals(p.OccurrenceId, occurrenceId, StringComparison.Ordinal));
        if (target is null)
        {
            index = -1;
            return false;
        }

        index = target.EffectiveIndex;
        return true;
    }

    /// <summary>
    /// Copies the effective MX values into the drafts. A mx-target value that is not a string
    /// becomes "", and each flag is true only when its value is a boxed true. An option with no
    /// source information counts as editable. All three disabled only when each option is
    /// read-only.
    /// </summary>
    private void SyncMxDraftsFromStatus()
    {
        if (_status is null)
        {
            _mxDefaultsAllReadOnly = true;
            return;
        }

        var mxF = PageEditor.Field("dns-records", "mx-target");
        var lmF = PageEditor.Field("dns-records", "localmx");
        var smF = PageEditor.Field("dns-records", "selfmx");
        _mxTargetDraft = PageEditor.GetEffectiveValue(_status, mxF) as string ?? "";
        _localmxDraft = PageEditor.GetEffectiveValue(_status, lmF) is true;
        _selfmxDraft = PageEditor.GetEffectiveValue(_status, smF) is true;

        var src = _status.EffectiveConfigSources;
        _mxTargetReadOnly = src?.MxTarget?.IsReadOnly == true;
        _localmxReadOnly = src?.Localmx?.IsReadOnly == true;
        _selfmxReadOnly = src?.Selfmx?.IsReadOnly == true;
        _mxDefaultsAllReadOnly = _mxTargetReadOnly && _localmxReadOnly && _selfmxReadOnly;
        // Only the mx-target input gets a read-only tooltip.
        _mxTargetTitle = src?.MxTarget?.GetReadOnlyTooltip();
    }

    /// <summary>
    /// Writes each option that is not read-only. A blank mx-target is written as null, otherwise
    /// its trimmed text. Any exception's message is shown under the controls. A successful apply
    /// refreshes the status, which also resyncs the drafts.
    /// </summary>
    private async Task ApplyMxDefaultsAsync()
    {
        _mxDefaultsError = null;
        if (_status is null || _mxDefaultsAllReadOnly)
        {
            return;
        }

        try
        {
            PageEditor.EnsureEditMode();
            if (!_mxTargetReadOnly)
            {
                PageEditor.SetSingleValue(
                    _status,
                    PageEditor.Field("dns-records", "mx-target"),
                    string.IsNullOrWhiteSpace(_mxTargetDraft) ? null : _mxTargetDraft.Trim());
            }

            if (!_localmxReadOnly)
            {
                PageEditor.SetSingleValue(_status, PageEditor.Field("dns-records", "localmx"), _localmxDraft);
            }

            if (!_selfmxReadOnly)
            {
                PageEditor.SetSingleValue(_status, PageEditor.Field("dns-records", "selfmx"), _selfmxDraft);
            }

            await RefreshStatusAsync();
        }
        catch (Exception ex)
        {
            _mxDefaultsError = ex.Message;
        }
    }

    /// <summary>
    /// Fetches the status, rebuilds the rows, resyncs the MX drafts and then renders through
    /// InvokeAsync. The callers include callbacks from child components. Any exception leaves the
    /// previous status, rows and drafts in place and shows no message.
    /// </summary>
    private async Task RefreshStatusAsync()
    {
        try
        {
            _status = await StatusClient.GetStatusAsync();
            RebuildRows();
            SyncMxDraftsFromStatus();
            await InvokeAsync(StateHasChanged);
        }
        catch
        {
        }
    }

    /// <summary>
    /// The lookup reads each option's values through PageEditor rather than straight from the
    /// status. With no status the row list is empty.
    /// </summary>
    private void RebuildRows()
    {
        _allRows = _status is null
            ? Array.Empty<DnsRecordRow>()
            : DnsRecordsProjection.BuildRows(
                _status,
                optionName => PageEditor.GetEffectiveMultiValues(_status, PageEditor.Field("dns-records", optionName)));
    }

    /// <summary>
    /// First load. On failure _status stays null, the page keeps showing the loading
    /// placeholder and the error is shown as a notification.
    /// </summary>
    private async Task LoadAsync()
    {
        try
        {
            _status = await StatusClient.GetStatusAsync();
            RebuildRows();
            SyncMxDraftsFromStatus();
        }
        catch (Exception ex)
        {
            NotificationService.ShowError("Could not load the configuration: " + ex.Message);
        }
    }

    /// <summary>
    /// JavaScript interop is only usable after rendering, so the module is imported and initialized
    /// on the first render. Every later render asks it to update the cues, since the tables may
    /// have changed width or content.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _dnsRecordsTableScrollCueModule = await JSRuntime.InvokeAsyncSafe<IJSObjectReference?>(
                "import",
                CancellationToken.None,
                "/js/modules/table-scroll-cue.js");
            if (_dnsRecordsTableScrollCueModule is not null)
            {
                await _dnsRecordsTableScrollCueModule.InvokeVoidAsyncSafe("initTableScrollCue");
            }

            return;
        }

        if (_dnsRecordsTableScrollCueModule is not null)
        {
            await _dnsRecordsTableScrollCueModule.InvokeVoidAsyncSafe("updateTableScrollCue");
        }
    }

    /// <summary>
    /// Releases the scroll-cue module when the page is removed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await CleanupDnsRecordsTableScrollCueAsync();
    }

    /// <summary>
    /// The field is taken and nulled first, so a second call returns early. The finally block
    /// releases the module even if its dispose function throws.
    /// </summary>
    private async Task CleanupDnsRecordsTableScrollCueAsync()
    {
        var module = _dnsRecordsTableScrollCueModule;
        _dnsRecordsTableScrollCueModule = null;
        if (module is null)
        {
            return;
        }

        try
        {
            await module.InvokeVoidAsyncSafe("disposeTableScrollCue");
        }
        finally
        {
            await module.DisposeAsyncSafe();
        }
    }

    /// <summary>
    /// Only key presses inside the toolbar div reach this handler. Escape there closes any open
    /// editor, and every other key is ignored.
    /// </summary>
    private void OnToolbarKeyDown(KeyboardEventArgs e)
    {
        if (e.Key != "Escape")
        {
            return;
        }

        CloseEditor();
    }
}
