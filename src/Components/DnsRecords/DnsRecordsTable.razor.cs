/*
 * Renders DNS record rows given by the parent and hands edit and remove requests back through
 * callbacks, so the table changes no configuration itself. Each column's help control shows a
 * fixed help string as an info notification through the injected service. TableId and TableCaption
 * fall back to fixed defaults when the parent sets none.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using DnsmasqWebUI.Infrastructure.Services.UI.Notifications.Abstractions;
using DnsmasqWebUI.Models.DnsRecords;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Components.DnsRecords;

public partial class DnsRecordsTable : ComponentBase
{
    /// <summary>Tooltips for column headers (also used for click help via the “?” control).</summary>
    private const string TypeColumnHelpText = "The dnsmasq option name for this line (for example cname, host-record, srv-host).";
    private const string SummaryColumnHelpText = "A short plain-language description of the record. The monospace line below is the exact config value dnsmasq uses.";
    private const string SourceColumnHelpText = "Which configuration file defined this line. Editable means the app can write changes to that source; read-only means it appears in the effective config but is not managed from the app’s writable file.";
    private const string StatusColumnHelpText = "Per-line syntax validation from option semantics plus page-local warnings (duplicates, incomplete rows, or unusual combinations such as CNAME vs host-record on the same name).";
    private const string ActionsColumnHelpText = "Edit opens the structured form for this directive when the row is editable. Remove drops this exact line from the effective multi-value list (same as deleting in Effective configuration).";

    /// <summary>
    /// Defaults to an empty array so the table renders with no rows when the parent omits this
    /// parameter.
    /// </summary>
    [Parameter]
    public IReadOnlyList<DnsRecordRow> Rows { get; set; } = Array.Empty<DnsRecordRow>();

    /// <summary>
    /// Both row callbacks pass the chosen row back, leaving what edit or remove means to the
    /// parent.
    /// </summary>
    [Parameter]
    public EventCallback<DnsRecordRow> OnEditRow { get; set; }

    [Parameter]
    public EventCallback<DnsRecordRow> OnDeleteRow { get; set; }

    [Parameter]
    public string TableId { get; set; } = "dns-records-table";

    [Parameter]
    public string TableCaption { get; set; } = "DNS record lines for scanning and editing";

    /// <summary>
    /// Set by dependency injection; the default! initializer only silences the nullable warning.
    /// </summary>
    [Inject]
    private INotificationService NotificationService { get; set; } = default!;

    /// <summary>
    /// Each help handler shows one of the constant texts above, the same text as that column's
    /// header tooltip.
    /// </summary>
    private void OnTypeHelpClick() => NotificationService.ShowInfo(TypeColumnHelpText);
    private void OnSummaryHelpClick() => NotificationService.ShowInfo(SummaryColumnHelpText);
    private void OnSourceHelpClick() => NotificationService.ShowInfo(SourceColumnHelpText);
    private void OnStatusHelpClick() => NotificationService.ShowInfo(StatusColumnHelpText);
    private void OnActionsHelpClick() => NotificationService.ShowInfo(ActionsColumnHelpText);
}
