using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;
using System.Threading.Tasks;

namespace DnsmasqWebUI.Components.EffectiveConfig;

public partial class EffectiveConfigToolbar : ComponentBase
{
    [Parameter]
    public EventCallback<string> SearchTermChanged { get; set; }

    /// <summary>When true, search box is shown and Save/Exit edit mode buttons are shown. When false, only Edit is shown.</summary>
    [Parameter]
    public bool IsEditMode { get; set; }

    /// <summary>Number of pending (unsaved) changes; shown next to Save and used for tooltip.</summary>
    [Parameter]
    public int PendingChangesCount { get; set; }

    /// <summary>Validation summary; when non-empty, show counts and clickable red/orange links that call OnOpenSaveModal.</summary>
    [Parameter]
    public System.Collections.Generic.IReadOnlyList<Models.Dnsmasq.EffectiveConfig.FieldIssue>? ValidationSummary { get; set; }

    /// <summary>
    /// A null summary counts as zero issues.
    /// </summary>
    private int ValidationErrorCount => ValidationSummary?.Count(i => i.Severity == Models.Dnsmasq.EffectiveConfig.FieldIssueSeverity.Error) ?? 0;
    private int ValidationWarningCount => ValidationSummary?.Count(i => i.Severity == Models.Dnsmasq.EffectiveConfig.FieldIssueSeverity.Warning) ?? 0;
    /// <summary>
    /// Gives one message per line, or an empty string when the summary is null or has no errors.
    /// </summary>
    private string ValidationErrorTooltip => ValidationSummary != null ? string.Join("\n", ValidationSummary.Where(i => i.Severity == Models.Dnsmasq.EffectiveConfig.FieldIssueSeverity.Error).Select(i => i.Message)) : "";
    private string ValidationWarningTooltip => ValidationSummary != null ? string.Join("\n", ValidationSummary.Where(i => i.Severity == Models.Dnsmasq.EffectiveConfig.FieldIssueSeverity.Warning).Select(i => i.Message)) : "";

    /// <summary>When true, show "collapse all" icon; when false, show "expand all".</summary>
    [Parameter]
    public bool AllSectionsExpanded { get; set; }

    [Parameter]
    public EventCallback OnExpandAll { get; set; }

    [Parameter]
    public EventCallback OnCollapseAll { get; set; }

    private async Task OnToggleExpandCollapse()
    {
        // This only reads AllSectionsExpanded and never flips it, so the parent must update the
        // parameter after handling the callback, or every click repeats the same action.
        if (AllSectionsExpanded)
            await OnCollapseAll.InvokeAsync();
        else
            await OnExpandAll.InvokeAsync();
    }

    [Parameter]
    public EventCallback OnEnterEditMode { get; set; }

    [Parameter]
    public EventCallback OnExitEditModeWithConfirm { get; set; }

    /// <summary>Called when user clicks the changes count to open the Save changes modal.</summary>
    [Parameter]
    public EventCallback OnOpenSaveModal { get; set; }

    /// <summary>When false, search box is hidden (e.g. when there are no config items to search).</summary>
    [Parameter]
    public bool ShowSearchBox { get; set; } = true;

    private async Task OnSearchInput(ChangeEventArgs e)
    {
        // A null input value is passed on as an empty string, so listeners never receive null.
        await SearchTermChanged.InvokeAsync(e.Value?.ToString() ?? "");
    }

    private async Task OnChangesLinkKeyDown(KeyboardEventArgs e)
    {
        // Enter and Space activate the link the way a button would for keyboard users. Other keys
        // are ignored.
        if (e.Key == "Enter" || e.Key == " ")
            await OnOpenSaveModal.InvokeAsync();
    }

    /// <summary>
    /// The validation links open the same Save modal as the changes link.
    /// </summary>
    private async Task OnValidationLinkKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter" || e.Key == " ")
            await OnOpenSaveModal.InvokeAsync();
    }

    /// <summary>Current search term (for preserving input text when deletions are removed from the list).</summary>
    [Parameter]
    public string SearchTerm { get; set; } = "";
}
