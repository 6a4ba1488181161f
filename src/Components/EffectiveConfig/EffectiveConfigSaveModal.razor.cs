/*
 * Renders the confirmation and result dialog for saving pending dnsmasq configuration edits,
 * building the markup by hand with RenderTreeBuilder instead of a Razor template. The parent
 * passes in the pending changes, the service status, the edit session, the current save state and
 * any save or restore result, and receives every user action through EventCallbacks; apart from
 * those parameters the component keeps no state. BuildRenderTree lays out the header, body, footer
 * and backdrop, BuildBody picks one panel from SaveState, and BuildFooter picks the matching
 * buttons. Close-type actions are checked against AllowClose so the dialog cannot be dismissed
 * while a save or restore runs. Revert buttons change Session.Draft directly and then notify the
 * parent.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.IO;
using System.Linq;
using DnsmasqWebUI.Components.Shared;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;
using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DnsmasqWebUI.Components.EffectiveConfig
{
    /// <summary>
    /// Every build reads the parameters fresh, so the parent switches the visible panel and buttons
    /// just by passing a new SaveState or result.
    /// </summary>
    public class EffectiveConfigSaveModal : ComponentBase
    {
        /// <summary>
        /// Only PendingOptionChange and PendingManagedHostsChange entries are rendered or counted
        /// toward target files. Count is read without a null check, so the parent must always
        /// supply a list.
        /// </summary>
        [Parameter]
        public IReadOnlyList<PendingDnsmasqChange> PendingChanges { get; set; } = null!;

        /// <summary>
        /// May be null. GetTargetFileNames then returns an empty list and the Targets section is
        /// not rendered.
        /// </summary>
        [Parameter]
        public DnsmasqServiceStatus Status { get; set; } = null!;

        /// <summary>
        /// Draft is read for validation issues and is changed in place by the revert buttons.
        /// </summary>
        [Parameter]
        public IEffectiveConfigEditSession Session { get; set; } = null!;

        /// <summary>
        /// Selects both the body panel in BuildBody and the button set in BuildFooter. Saving and
        /// RestoreInProgress also block every close path through AllowClose.
        /// </summary>
        [Parameter]
        public EffectiveConfigSaveFlow.SaveUiState SaveState { get; set; }

        /// <summary>
        /// Read only by the ValidateFailed, WriteFailed and ReloadFailed panels and by the footer.
        /// Its Backups list is what RestoreAll hands to OnRestore.
        /// </summary>
        [Parameter]
        public EffectiveConfigSaveResult? SaveResult { get; set; }

        /// <summary>
        /// Read only when SaveState is RestoreFailed. If it is null in that state, the body falls
        /// back to the pending-change list.
        /// </summary>
        [Parameter]
        public EffectiveConfigRestoreResult? RestoreResult { get; set; }

        /// <summary>
        /// Raised through Close by the header X, the backdrop and Cancel, and by the "Continue
        /// editing" button in the WriteFailed-without-backups and RestoreFailed footers.
        /// </summary>
        [Parameter]
        public EventCallback OnClose { get; set; }

        /// <summary>
        /// Raised only by the "Continue editing" button in the footer shown after a failed save
        /// that produced backups.
        /// </summary>
        [Parameter]
        public EventCallback OnContinueEditing { get; set; }

        /// <summary>
        /// Raised by the Save button. That button exists only in the idle footer and is disabled
        /// when there is nothing to save or validation is blocking.
        /// </summary>
        [Parameter]
        public EventCallback OnSave { get; set; }

        /// <summary>
        /// Receives the full SaveResult.Backups list, never a subset.
        /// </summary>
        [Parameter]
        public EventCallback<IReadOnlyList<DnsmasqManagedBackup>> OnRestore { get; set; }

        /// <summary>
        /// Invoked after a revert has already been applied to Session.Draft. The rows shown here
        /// change only once the parent passes a new PendingChanges list.
        /// </summary>
        [Parameter]
        public EventCallback OnReverted { get; set; }

        /// <summary>
        /// Raised by the "Stop editing" buttons in the failed-with-backups and RestoreFailed
        /// footers.
        /// </summary>
        [Parameter]
        public EventCallback OnCloseAndEndEdit { get; set; }

        /// <summary>
        /// False only while Saving or RestoreInProgress; every failure state counts as closable.
        /// Besides guarding the close handlers, a false value disables the header X, selects the
        /// spinner body and leaves the footer empty.
        /// </summary>
        private bool AllowClose => SaveState != EffectiveConfigSaveFlow.SaveUiState.Saving &&
                                   SaveState != EffectiveConfigSaveFlow.SaveUiState.RestoreInProgress;

        /// <summary>
        /// File names that will be written: managed dnsmasq .conf and/or generated managed-hosts file.
        /// </summary>
        private IReadOnlyList<string> TargetFileNames => GetTargetFileNames();

        /// <summary>
        /// Builds the file-name list from scratch on every read of TargetFileNames. The managed
        /// .conf name comes first, then the managed-hosts name, and directories are stripped. For
        /// example, one option change with ManagedFilePath "/etc/dnsmasq.d/managed.conf" plus a
        /// hosts change gives ["managed.conf", "&lt;hosts file name&gt;"].
        /// </summary>
        private IReadOnlyList<string> GetTargetFileNames()
        {
            var list = new List<string>();
            // With no status the managed .conf path is unknown, so the whole list is left empty,
            // even if a hosts change exists.
            if (Status is null)
            {
                return list;
            }

            var hasOptionChanges = PendingChanges.OfType<PendingOptionChange>().Any();
            // Option changes add the .conf name only when the status has a managed file path. An
            // empty path adds nothing.
            if (hasOptionChanges && !string.IsNullOrEmpty(Status.ManagedFilePath))
            {
                list.Add(Path.GetFileName(Status.ManagedFilePath));
            }

            // FirstOrDefault means at most one hosts file name is listed, even if several hosts
            // changes were pending.
            var managedHostsChange = PendingChanges.OfType<PendingManagedHostsChange>().FirstOrDefault();
            if (managedHostsChange is not null)
            {
                list.Add(Path.GetFileName(managedHostsChange.ManagedHostsFilePath));
            }

            return list;
        }

        /// <summary>
        /// Runs a new GetValidationSummary on each access and keeps only Error severity.
        /// BuildPendingChanges copies the result into a local so it is computed once per render.
        /// </summary>
        private IReadOnlyList<FieldIssue> ValidationErrors =>
            Session.Draft.GetValidationSummary()
                .Where(i => i.Severity == FieldIssueSeverity.Error)
                .ToList();

        /// <summary>
        /// Same as ValidationErrors, but keeps Warning severity. Issues of any other severity are
        /// shown in neither list.
        /// </summary>
        private IReadOnlyList<FieldIssue> ValidationWarnings =>
            Session.Draft.GetValidationSummary()
                .Where(i => i.Severity == FieldIssueSeverity.Warning)
                .ToList();

        /// <summary>
        /// Asked of the draft separately from the error list. The Save button uses only this flag,
        /// not the count of displayed errors.
        /// </summary>
        private bool HasBlockingValidationErrors => Session.Draft.HasBlockingValidationErrors();

        /// <summary>
        /// Chooses what to show for a failed validation, in this order: both streams joined by a
        /// blank line with stderr first, then whichever stream is non-empty after trimming, then
        /// the exit code if it is not negative, then a placeholder. For example, empty streams with
        /// exit code 3 give "Exit code: 3. (No output captured)".
        /// </summary>
        private static string GetValidationFailedOutput(EffectiveConfigSaveResult result)
        {
            var err = (result.ValidationStdErr ?? "").Trim();
            var stdout = (result.ValidationStdOut ?? "").Trim();
            if (err.Length > 0 && stdout.Length > 0)
                return err + "\n\n" + stdout;
            if (err.Length > 0)
                return err;
            if (stdout.Length > 0)
                return stdout;
            // A negative exit code is treated as unknown, so only the placeholder text is
            // returned.
            var exit = result.ValidationExitCode >= 0 ? $"Exit code: {result.ValidationExitCode}." : "";
            if (!string.IsNullOrEmpty(exit))
                return exit + " (No output captured)";
            return "(No output captured)";
        }

        /// <summary>
        /// Same precedence as GetValidationFailedOutput, applied to the restart command's streams
        /// and exit code. For example, stderr "  failed\n" with stdout "ok" gives "failed\n\nok".
        /// </summary>
        private static string GetRestartFailedOutput(EffectiveConfigSaveResult result)
        {
            var err = (result.RestartStdErr ?? "").Trim();
            var stdout = (result.RestartStdOut ?? "").Trim();
            if (err.Length > 0 && stdout.Length > 0)
                return err + "\n\n" + stdout;
            if (err.Length > 0)
                return err;
            if (stdout.Length > 0)
                return stdout;
            var exit = result.RestartExitCode >= 0 ? $"Exit code: {result.RestartExitCode}." : "";
            if (!string.IsNullOrEmpty(exit))
                return exit + " (No output captured)";
            return "(No output captured)";
        }

        /// <summary>
        /// Restore failures consider only stderr and the exit code; restart stdout is not shown
        /// here. A non-negative exit code with no stderr yields "Exit code: N. (No output
        /// captured)".
        /// </summary>
        private static string GetRestoreFailedOutput(EffectiveConfigRestoreResult result)
        {
            var err = (result.RestartStdErr ?? "").Trim();
            if (err.Length > 0)
                return err;
            var exit = result.RestartExitCode >= 0 ? $"Exit code: {result.RestartExitCode}." : "";
            if (!string.IsNullOrEmpty(exit))
                return exit + " (No output captured)";
            return "(No output captured)";
        }

        /// <summary>
        /// Decides whether a pending value counts as a list. A match returns the same instance, not
        /// a copy; null means a scalar. A plain string is not an IReadOnlyList&lt;string&gt;, so it
        /// is treated as a scalar too, and so is any other collection type.
        /// </summary>
        private static IReadOnlyList<string>? AsStringList(object? v)
        {
            if (v is null)
            {
                return null;
            }

            if (v is IReadOnlyList<string> ro)
            {
                return ro;
            }

            if (v is List<string> l)
            {
                return l;
            }

            if (v is string[] a)
            {
                return a;
            }

            return null;
        }

        /// <summary>
        /// Turns a scalar pending value into display text. The KeyOnlyOrValue lookup comes first
        /// and bypasses the bool and list handling, so for such an option true prints as "True".
        /// Otherwise null gives "(not set)", true/false give "on"/"off", ["a","b"] gives "a, b" and
        /// an empty list gives "(none)". Without an optionName no write-behavior lookup is made.
        /// </summary>
        private static string FormatValue(object? v, string? optionName = null)
        {
            if (optionName is not null &&
                EffectiveConfigWriteSemantics.GetBehavior(optionName) == EffectiveConfigWriteBehavior.KeyOnlyOrValue)
            {
                return FormatKeyOnlyOrValue(v);
            }

            if (v is null)
            {
                return "(not set)";
            }

            if (v is bool b)
            {
                return b ? "on" : "off";
            }

            if (AsStringList(v) is { } list)
            {
                return list.Count > 0 ? string.Join(", ", list) : "(none)";
            }

            return v.ToString() ?? "(not set)";
        }

        /// <summary>
        /// Tells absence apart from an empty value: null prints "(not set)", an empty string prints
        /// "(set)", and anything else prints its ToString, e.g. "eth0".
        /// </summary>
        private static string FormatKeyOnlyOrValue(object? v)
        {
            if (v is null)
            {
                return "(not set)";
            }

            var s = v.ToString();
            if (string.IsNullOrEmpty(s))
            {
                return "(set)";
            }

            return s;
        }

        /// <summary>
        /// Reverts by section and option name, so the draft decides which value is restored. The
        /// parent is notified only after the draft changes.
        /// </summary>
        private async Task RevertOption(PendingOptionChange change)
        {
            Session.Draft.RevertChange(change.SectionId, change.OptionName);
            await OnReverted.InvokeAsync();
        }

        /// <summary>
        /// Drops the whole managed-hosts draft in one step, not individual lines, and then notifies
        /// the parent.
        /// </summary>
        private async Task RevertManagedHosts()
        {
            Session.Draft.RevertManagedHostsDraft();
            await OnReverted.InvokeAsync();
        }

        /// <summary>
        /// A backdrop click acts like the header X and is ignored while a save or restore is
        /// running.
        /// </summary>
        private async Task OnBackdropClick()
        {
            if (!AllowClose)
            {
                return;
            }

            await Close();
        }

        /// <summary>
        /// Checked here as well because Close is reached from several buttons and the backdrop,
        /// while the disabled attribute covers only the header X.
        /// </summary>
        private async Task Close()
        {
            if (!AllowClose)
            {
                return;
            }

            await OnClose.InvokeAsync();
        }

        /// <summary>
        /// Guarded for the same reason as Close, so a click arriving during a save does not leave
        /// the dialog.
        /// </summary>
        private async Task ContinueEditing()
        {
            if (!AllowClose)
            {
                return;
            }

            await OnContinueEditing.InvokeAsync();
        }

        /// <summary>
        /// No AllowClose check here. Only the idle footer renders the Save button, and that footer
        /// is itself rendered only when AllowClose is true.
        /// </summary>
        private async Task Save()
        {
            await OnSave.InvokeAsync();
        }

        /// <summary>
        /// Does nothing without a save result or with an empty backup list, so OnRestore never
        /// receives an empty list from here.
        /// </summary>
        private async Task RestoreAll()
        {
            if (SaveResult is null || SaveResult.Backups.Count == 0)
                return;
            await OnRestore.InvokeAsync(SaveResult.Backups);
        }

        /// <summary>
        /// Guarded like Close, so ending the edit session cannot begin while a save or restore is
        /// running.
        /// </summary>
        private async Task CloseAndEndEdit()
        {
            if (!AllowClose)
            {
                return;
            }

            await OnCloseAndEndEdit.InvokeAsync();
        }

        /// <summary>
        /// Sequence numbers must stay fixed for each source position so Blazor's diff can match
        /// elements between renders. The body and footer are wrapped in regions, which give their
        /// helpers their own numbering that starts again at 0. The backdrop is a child of the outer
        /// modal div, placed after the dialog.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal fade show");
            builder.AddAttribute(2, "style", "display: block;");
            builder.AddAttribute(3, "tabindex", "-1");
            builder.AddAttribute(4, "role", "dialog");
            builder.AddAttribute(5, "aria-labelledby", "ec-save-modal-title");
            builder.AddAttribute(6, "aria-modal", "true");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "modal-dialog modal-dialog-scrollable");
            builder.AddAttribute(9, "role", "document");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "modal-content");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "modal-header");
            // The id here must match the aria-labelledby value set on the outer div.
            builder.AddMarkupContent(14, "<h5 class=\"modal-title\" id=\"ec-save-modal-title\">Save effective config changes</h5>");
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "class", "btn-close");
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddAttribute(19, "aria-label", "Close");
            // Disabled while busy, so the X is blocked both visually and again inside Close.
            builder.AddAttribute(20, "disabled", !AllowClose);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "modal-body ec-save-modal-body");
            // The region isolates BuildBody's sequence numbers from this method's, because
            // BuildBody reuses low numbers.
            builder.OpenRegion(23);
            BuildBody(builder);
            builder.CloseRegion();
            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "modal-footer ec-save-modal-footer");
            builder.OpenRegion(26);
            BuildFooter(builder);
            builder.CloseRegion();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "modal-backdrop fade show");
            builder.AddAttribute(29, "style", "display: block;");
            // Bound to this component through EventCallback.Factory, so the component re-renders
            // after the handler finishes.
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackdropClick));
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Checks run in a fixed order. The busy spinner comes first, whatever results are present.
        /// Each failure panel needs both its state and its result object; otherwise control falls
        /// through to the pending-change list. For example, ValidateFailed with a null SaveResult
        /// shows the pending changes.
        /// </summary>
        private void BuildBody(RenderTreeBuilder builder)
        {
            if (!AllowClose)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "ec-save-modal-loading text-center py-4");
                builder.AddMarkupContent(2, "<div class=\"spinner-border text-primary\" role=\"status\" aria-hidden=\"true\"></div>");
                builder.OpenElement(3, "p");
                builder.AddAttribute(4, "class", "text-muted mt-2 mb-0");
                // Any busy state other than Saving is RestoreInProgress, so it gets the restore
                // wording.
                builder.AddContent(5, SaveState == EffectiveConfigSaveFlow.SaveUiState.Saving
                    ? "Saving, validating and restarting…"
                    : "Restoring backup and restarting…");
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (SaveState == EffectiveConfigSaveFlow.SaveUiState.ValidateFailed && SaveResult is not null)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "ec-save-modal-reload-failed");
                builder.AddMarkupContent(8,
                    "<div class=\"alert alert-danger mb-3 d-flex align-items-center gap-2 ec-save-modal-alert\">" +
                    "<i class=\"bi bi-exclamation-triangle-fill ec-save-modal-alert-icon\" aria-hidden=\"true\"></i> " +
                    "<div class=\"ec-save-modal-alert-text\"><strong>Changes were saved, but validation failed.</strong> " +
                    "Restart was not attempted. You can restore the backups or keep editing.</div></div>");
                // The backup list is rendered only when the save actually created backups.
                if (SaveResult.Backups.Count > 0)
                {
                    builder.OpenRegion(9);
                    BuildBackups(builder, SaveResult.Backups);
                    builder.CloseRegion();
                }

                // Always rendered, because GetValidationFailedOutput returns placeholder text even
                // when nothing was captured.
                builder.OpenRegion(10);
                BuildCommandOutput(builder, "Validation output", GetValidationFailedOutput(SaveResult));
                builder.CloseRegion();
                builder.CloseElement();
            }
            else if (SaveState == EffectiveConfigSaveFlow.SaveUiState.WriteFailed && SaveResult is not null)
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "ec-save-modal-reload-failed");
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "alert alert-danger mb-3 d-flex align-items-center gap-2 ec-save-modal-alert");
                builder.AddMarkupContent(15, "<i class=\"bi bi-exclamation-triangle-fill ec-save-modal-alert-icon\" aria-hidden=\"true\"></i> ");
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "ec-save-modal-alert-text");
                builder.AddMarkupContent(18, "<strong>Save failed.</strong> ");
                // The server message goes through AddContent, so it is HTML-encoded, unlike the
                // fixed markup strings around it.
                builder.AddContent(19, SaveResult.UserMessage);
                // The restore hint is added only when backups exist, matching the footer, which
                // offers "Restore backups" only in that case.
                builder.AddContent(20, SaveResult.Backups?.Count > 0
                    ? " You can restore the backups to revert any partial write, or continue editing."
                    : "");
                builder.CloseElement();
                builder.CloseElement();
                if (SaveResult.Backups?.Count > 0)
                {
                    // Uses the null-conditional count from the line above, so a WriteFailed result
                    // without a backups list simply skips this block.
                    builder.OpenRegion(21);
                    BuildBackups(builder, SaveResult.Backups);
                    builder.CloseRegion();
                }

                builder.CloseElement();
            }
            else if (SaveState == EffectiveConfigSaveFlow.SaveUiState.ReloadFailed && SaveResult is not null)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "ec-save-modal-reload-failed");
                builder.AddMarkupContent(24,
                    "<div class=\"alert alert-danger mb-3 d-flex align-items-center gap-2 ec-save-modal-alert\">" +
                    "<i class=\"bi bi-exclamation-triangle-fill ec-save-modal-alert-icon\" aria-hidden=\"true\"></i> " +
                    "<div class=\"ec-save-modal-alert-text\"><strong>Changes were saved, but the restart command failed.</strong> " +
                    "You can restore the backups or keep editing.</div></div>");
                if (SaveResult.Backups.Count > 0)
                {
                    builder.OpenRegion(25);
                    BuildBackups(builder, SaveResult.Backups);
                    builder.CloseRegion();
                }

                builder.OpenRegion(26);
                // Uses the restart output helper, since in this state the files were written and
                // the restart command failed.
                BuildCommandOutput(builder, "Command output", GetRestartFailedOutput(SaveResult));
                builder.CloseRegion();
                builder.CloseElement();
            }
            else if (SaveState == EffectiveConfigSaveFlow.SaveUiState.RestoreFailed && RestoreResult is not null)
            {
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "ec-save-modal-restore-failed");
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "alert alert-danger mb-3 d-flex align-items-center gap-2 ec-save-modal-alert");
                builder.AddMarkupContent(31, "<i class=\"bi bi-exclamation-triangle-fill ec-save-modal-alert-icon\" aria-hidden=\"true\"></i> ");
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "ec-save-modal-alert-text");
                // The restore message is shown as the whole alert text, with no bold heading in
                // front of it.
                builder.AddContent(34, RestoreResult.UserMessage);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenRegion(35);
                // Shows only stderr or the exit code, as GetRestoreFailedOutput chooses.
                BuildCommandOutput(builder, "Command output", GetRestoreFailedOutput(RestoreResult));
                builder.CloseRegion();
                builder.CloseElement();
            }
            else
            {
                builder.OpenRegion(36);
                BuildPendingChanges(builder);
                builder.CloseRegion();
            }
        }

        /// <summary>
        /// Each entry reads "target → backup" using file names only. For example, a target
        /// "/etc/dnsmasq.d/managed.conf" and its backup path show as "managed.conf → &lt;backup
        /// file name&gt;".
        /// </summary>
        private static void BuildBackups(RenderTreeBuilder builder, IEnumerable<DnsmasqManagedBackup> backups)
        {
            builder.OpenElement(0, "p");
            builder.AddAttribute(1, "class", "ec-save-modal-backups mb-2");
            builder.AddMarkupContent(2, "<span class=\"text-muted\">Backups created:</span> ");
            builder.OpenElement(3, "ul");
            builder.AddAttribute(4, "class", "small ec-save-modal-backup-list mb-0 mt-1");
            foreach (var backup in backups)
            {
                builder.OpenElement(5, "li");
                builder.OpenElement(6, "code");
                builder.AddAttribute(7, "class", "ec-save-modal-backup-code");
                builder.AddContent(8, Path.GetFileName(backup.TargetPath));
                builder.CloseElement();
                builder.AddMarkupContent(9, " → ");
                builder.OpenElement(10, "code");
                builder.AddAttribute(11, "class", "ec-save-modal-backup-code");
                builder.AddContent(12, Path.GetFileName(backup.BackupPath));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// A pre element keeps line breaks, including the blank line GetValidationFailedOutput and
        /// GetRestartFailedOutput put between stderr and stdout.
        /// </summary>
        private static void BuildCommandOutput(RenderTreeBuilder builder, string title, string output)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ec-save-modal-stderr mb-3");
            builder.OpenElement(2, "p");
            builder.AddAttribute(3, "class", "text-muted small mb-1");
            builder.OpenElement(4, "strong");
            builder.AddContent(5, title);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(6, "pre");
            builder.AddAttribute(7, "class", "ec-save-modal-pre border rounded p-2 bg-light small mb-0 text-body");
            builder.AddContent(8, output);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders in this order: validation issues, intro text, target files, then either the
        /// empty notice or one row per change. Validation issues can appear even with no pending
        /// changes, because they are computed over the whole draft.
        /// </summary>
        private void BuildPendingChanges(RenderTreeBuilder builder)
        {
            var errors = ValidationErrors;
            var warnings = ValidationWarnings;
            // The explanatory paragraph appears only when there is at least one error or warning.
            if (errors.Count > 0 || warnings.Count > 0)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "ec-save-modal-validation mb-3");
                builder.AddMarkupContent(2,
                    "<p class=\"text-muted small mb-2\">" +
                    "Validation uses your effective configuration: values already on disk plus any pending edits listed below. " +
                    "Reverting pending edits only clears issues that those edits introduced; messages can remain when they reflect saved settings." +
                    "</p>");
                if (errors.Count > 0)
                {
                    builder.OpenRegion(3);
                    BuildIssueList(builder, "alert alert-danger py-2 mb-2", "Validation errors", errors);
                    builder.CloseRegion();
                }

                if (warnings.Count > 0)
                {
                    builder.OpenRegion(4);
                    BuildIssueList(builder, "alert alert-warning py-2 mb-2", "Validation warnings", warnings);
                    builder.CloseRegion();
                }

                builder.CloseElement();
            }

            if (PendingChanges.Count > 0)
            {
                builder.AddMarkupContent(5, "<p class=\"text-muted mb-3\">These changes will be written to your config. Remove any you don't want to keep.</p>");
            }

            // With no pending changes the target list is empty, since both file names depend on a
            // matching pending change.
            var targets = TargetFileNames;
            if (targets.Count > 0)
            {
                builder.OpenElement(6, "p");
                builder.AddAttribute(7, "class", "ec-save-modal-targets mb-3");
                builder.AddMarkupContent(8, "<span class=\"text-muted\">Targets:</span> ");
                builder.OpenElement(9, "ul");
                builder.AddAttribute(10, "class", "small mb-0 mt-1");
                foreach (var fileName in targets)
                {
                    builder.OpenElement(11, "li");
                    builder.OpenElement(12, "code");
                    builder.AddAttribute(13, "class", "small");
                    builder.AddContent(14, fileName);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            // Returns early so no empty list-group container is rendered.
            if (PendingChanges.Count == 0)
            {
                builder.AddMarkupContent(15,
                    "<div class=\"ec-save-modal-empty alert alert-light border text-center text-muted py-4 mb-0\">" +
                    "No pending changes. Close to continue editing.</div>");
                return;
            }

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "ec-save-modal-changes list-group list-group-flush");
            // Entries of any other change type are skipped without output.
            foreach (var pending in PendingChanges)
            {
                if (pending is PendingOptionChange change)
                {
                    builder.OpenRegion(18);
                    BuildOptionChange(builder, change);
                    builder.CloseRegion();
                }
                else if (pending is PendingManagedHostsChange hostsChange)
                {
                    builder.OpenRegion(19);
                    BuildManagedHostsChange(builder, hostsChange);
                    builder.CloseRegion();
                }
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Issue messages are added with AddContent and so are HTML-encoded. The caller chooses the
        /// alert colour through cssClass.
        /// </summary>
        private static void BuildIssueList(RenderTreeBuilder builder, string cssClass, string title, IReadOnlyList<FieldIssue> issues)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", cssClass);
            builder.OpenElement(2, "strong");
            builder.AddContent(3, title);
            builder.CloseElement();
            builder.OpenElement(4, "ul");
            builder.AddAttribute(5, "class", "mb-0 mt-1 ps-3");
            foreach (var issue in issues)
            {
                builder.OpenElement(6, "li");
                builder.AddContent(7, issue.Message);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// If either the old or the new value is a list, the whole change is shown as a list diff,
        /// with a missing side treated as empty. For example, old null and new ["a"] show "+ a".
        /// Otherwise both sides go through FormatValue with the option name, shown struck-through
        /// then arrow.
        /// </summary>
        private void BuildOptionChange(RenderTreeBuilder builder, PendingOptionChange change)
        {
            var oldList = AsStringList(change.OldValue);
            var newList = AsStringList(change.NewValue);
            var isListValue = oldList is not null || newList is not null;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "list-group-item ec-save-modal-item d-flex align-items-start gap-3 py-3 px-0 border-0 border-bottom");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "ec-save-modal-item-body flex-grow-1 min-width-0");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "d-flex align-items-center gap-2");
            builder.OpenComponent<StatusBadge>(6);
            builder.AddComponentParameter(7, "Kind", StatusBadgeKind.NeutralPill);
            builder.AddComponentParameter(8, "Text", change.OptionName);
            builder.AddComponentParameter(9, "Class", "ec-save-modal-option me-2");
            builder.CloseComponent();
            // For list values the header row holds only the option badge; the diff is placed below
            // it.
            if (!isListValue)
            {
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "ec-save-modal-diff text-body");
                builder.OpenElement(12, "span");
                builder.AddAttribute(13, "class", "text-muted text-decoration-line-through");
                builder.AddContent(14, FormatValue(change.OldValue, change.OptionName));
                builder.CloseElement();
                builder.AddMarkupContent(15, " <span class=\"text-muted mx-1\" aria-hidden=\"true\">→</span> ");
                builder.OpenElement(16, "span");
                builder.AddContent(17, FormatValue(change.NewValue, change.OptionName));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            if (isListValue)
            {
                builder.OpenRegion(18);
                BuildListDiff(builder, oldList ?? Array.Empty<string>(), newList ?? Array.Empty<string>());
                builder.CloseRegion();
            }

            // When CurrentSourceFilePath is set, its file name is shown after "Overrides"; no
            // directory is shown.
            if (change.CurrentSourceFilePath is not null)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "ec-save-modal-override small text-muted mt-1");
                builder.AddContent(21, "Overrides ");
                builder.AddContent(22, Path.GetFileName(change.CurrentSourceFilePath));
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.OpenRegion(23);
            // The lambda captures this row's change, so each button reverts only its own option.
            BuildRevertButton(builder, "Revert this change", "Revert " + change.OptionName, () => RevertOption(change));
            builder.CloseRegion();

            builder.CloseElement();
        }

        /// <summary>
        /// Except compares whole distinct values (ordinal for strings), so reordering and duplicate
        /// counts are invisible to it. The order-only view covers that gap. For example,
        /// [a,b]→[b,a] or [a]→[a,a] prints full Before/After lines, while [a,b]→[b,c] prints "− a"
        /// then "+ c". Identical lists produce an empty container.
        /// </summary>
        private static void BuildListDiff(RenderTreeBuilder builder, IReadOnlyList<string> before, IReadOnlyList<string> after)
        {
            var added = after.Except(before).ToList();
            var removed = before.Except(after).ToList();
            var orderOrDuplicatesOnly = added.Count == 0 && removed.Count == 0 &&
                                        !before.SequenceEqual(after, StringComparer.Ordinal);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ec-save-modal-multidiff ps-3 mt-1 small");
            if (orderOrDuplicatesOnly)
            {
                builder.AddMarkupContent(2, "<div class=\"text-muted\">Order or duplicates changed:</div>");
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "text-muted text-decoration-line-through");
                builder.AddContent(5, "Before: ");
                builder.AddContent(6, string.Join(", ", before));
                builder.CloseElement();
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "text-success");
                builder.AddContent(9, "After: ");
                builder.AddContent(10, string.Join(", ", after));
                builder.CloseElement();
            }
            else
            {
                // Removed items are listed before added ones, each in its own list's order.
                foreach (var item in removed)
                {
                    builder.OpenElement(11, "div");
                    builder.AddAttribute(12, "class", "text-muted text-decoration-line-through");
                    builder.AddContent(13, "− ");
                    builder.AddContent(14, item);
                    builder.CloseElement();
                }

                foreach (var item in added)
                {
                    builder.OpenElement(15, "div");
                    builder.AddAttribute(16, "class", "text-success");
                    builder.AddContent(17, "+ ");
                    builder.AddContent(18, item);
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        private void BuildManagedHostsChange(RenderTreeBuilder builder, PendingManagedHostsChange hostsChange)
        {
            // The line diff is computed once per render from the pending change, and each entry is
            // drawn according to its Kind.
            var lineDiffs = ManagedHostsPendingChangeDiff.Build(hostsChange);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "list-group-item ec-save-modal-item d-flex align-items-start gap-3 py-3 px-0 border-0 border-bottom");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "ec-save-modal-item-body flex-grow-1 min-width-0");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "d-flex align-items-center flex-wrap gap-2");
            builder.OpenComponent<StatusBadge>(6);
            builder.AddComponentParameter(7, "Kind", StatusBadgeKind.NeutralPill);
            builder.AddComponentParameter(8, "Text", "Managed hosts");
            builder.AddComponentParameter(9, "Class", "ec-save-modal-option me-2");
            builder.CloseComponent();
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "ec-save-modal-diff text-muted");
            // The header shows entry counts, e.g. "3 → 4 entries", not how many lines differ.
            builder.AddContent(12, hostsChange.OldEntries.Count);
            builder.AddMarkupContent(13, " → ");
            builder.AddContent(14, hostsChange.NewEntries.Count);
            builder.AddContent(15, " entries");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "small text-muted mt-1");
            builder.AddContent(18, Path.GetFileName(hostsChange.ManagedHostsFilePath));
            builder.CloseElement();

            if (lineDiffs.Count > 0)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "ec-save-modal-managed-hosts-diff small mt-2 ps-2 border-start border-secondary border-opacity-25");
                foreach (var line in lineDiffs)
                {
                    // Modified draws two rows, the old line and then the new one. OrderOnly draws
                    // a fixed note with no line text. Any other Kind draws nothing.
                    switch (line.Kind)
                    {
                        case ManagedHostsLineDiffKind.Added:
                            builder.OpenElement(21, "div");
                            builder.AddAttribute(22, "class", "text-success font-monospace text-break");
                            builder.AddContent(23, "+ ");
                            builder.AddContent(24, line.AfterLine);
                            builder.CloseElement();
                            break;
                        case ManagedHostsLineDiffKind.Removed:
                            builder.OpenElement(25, "div");
                            builder.AddAttribute(26, "class", "text-muted text-decoration-line-through font-monospace text-break");
                            builder.AddContent(27, "− ");
                            builder.AddContent(28, line.BeforeLine);
                            builder.CloseElement();
                            break;
                        case ManagedHostsLineDiffKind.Modified:
                            builder.OpenElement(29, "div");
                            builder.AddAttribute(30, "class", "text-muted text-decoration-line-through font-monospace text-break");
                            builder.AddContent(31, "~ ");
                            builder.AddContent(32, line.BeforeLine);
                            builder.CloseElement();
                            builder.OpenElement(33, "div");
                            builder.AddAttribute(34, "class", "text-success font-monospace text-break ms-1");
                            builder.AddContent(35, "→ ");
                            builder.AddContent(36, line.AfterLine);
                            builder.CloseElement();
                            break;
                        case ManagedHostsLineDiffKind.OrderOnly:
                            builder.AddMarkupContent(37, "<div class=\"text-muted fst-italic\">Line order changed (same entries).</div>");
                            break;
                    }
                }

                builder.CloseElement();
            }

            builder.CloseElement();

            builder.OpenRegion(38);
            // Reverts the whole managed-hosts draft, not the individual lines shown above.
            BuildRevertButton(builder, "Revert managed hosts change", "Revert managed hosts", RevertManagedHosts);
            builder.CloseRegion();

            builder.CloseElement();
        }

        /// <summary>
        /// Shared by both change kinds. title gives the hover text, ariaLabel the screen-reader
        /// name, and the visible label is always "Revert".
        /// </summary>
        private void BuildRevertButton(RenderTreeBuilder builder, string title, string ariaLabel, Func<Task> onClick)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "btn btn-sm btn-outline-danger flex-shrink-0");
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(4, "title", title);
            builder.AddAttribute(5, "aria-label", ariaLabel);
            builder.AddMarkupContent(6, "<i class=\"bi bi-arrow-counterclockwise me-1\" aria-hidden=\"true\"></i>Revert");
            builder.CloseElement();
        }

        /// <summary>
        /// Branches are tested in order. A failed save with backups gets restore, continue and stop
        /// buttons. WriteFailed without backups gets only continue. RestoreFailed gets continue and
        /// stop. Any other closable state gets Cancel and Save, and this includes ValidateFailed or
        /// ReloadFailed with no backups. Busy states render no buttons.
        /// </summary>
        private void BuildFooter(RenderTreeBuilder builder)
        {
            var failedWithBackups =
                (SaveState == EffectiveConfigSaveFlow.SaveUiState.ReloadFailed ||
                 SaveState == EffectiveConfigSaveFlow.SaveUiState.ValidateFailed ||
                 SaveState == EffectiveConfigSaveFlow.SaveUiState.WriteFailed) &&
                SaveResult?.Backups?.Count > 0;

            if (failedWithBackups)
            {
                builder.OpenRegion(0);
                BuildFooterButton(builder, "btn btn-primary", "bi-arrow-counterclockwise", "Restore backups", RestoreAll);
                builder.CloseRegion();
                builder.OpenRegion(1);
                BuildFooterButton(builder, "btn btn-outline-warning", "bi-pencil", "Continue editing", ContinueEditing);
                builder.CloseRegion();
                builder.OpenRegion(2);
                BuildFooterButton(builder, "btn btn-danger", "bi-x-circle", "Stop editing", CloseAndEndEdit);
                builder.CloseRegion();
            }
            else if (SaveState == EffectiveConfigSaveFlow.SaveUiState.WriteFailed)
            {
                builder.OpenRegion(3);
                // This "Continue editing" calls Close, and so raises OnClose rather than
                // OnContinueEditing.
                BuildFooterButton(builder, "btn btn-outline-warning", "bi-pencil", "Continue editing", Close);
                builder.CloseRegion();
            }
            else if (SaveState == EffectiveConfigSaveFlow.SaveUiState.RestoreFailed)
            {
                builder.OpenRegion(4);
                // As after a write failure, continuing raises OnClose here rather than
                // OnContinueEditing.
                BuildFooterButton(builder, "btn btn-outline-warning", "bi-pencil", "Continue editing", Close);
                builder.CloseRegion();
                builder.OpenRegion(5);
                BuildFooterButton(builder, "btn btn-danger", "bi-x-circle", "Stop editing", CloseAndEndEdit);
                builder.CloseRegion();
            }
            else if (AllowClose)
            {
                builder.OpenRegion(6);
                BuildFooterButton(builder, "btn btn-secondary", "bi-x", "Cancel", Close);
                builder.CloseRegion();
                builder.OpenRegion(7);
                // Disabled when nothing is pending or the draft reports blocking validation
                // errors. Warnings alone leave Save enabled.
                BuildFooterButton(builder, "btn btn-primary", "bi-floppy-fill", "Save", Save,
                    PendingChanges.Count == 0 || HasBlockingValidationErrors);
                builder.CloseRegion();
            }
        }

        /// <summary>
        /// iconClass is joined into raw markup without encoding, while text goes through AddContent
        /// and is encoded. The disabled attribute is sent as a bool, so false leaves it off.
        /// </summary>
        private void BuildFooterButton(RenderTreeBuilder builder, string cssClass, string iconClass, string text, Func<Task> onClick, bool disabled = false)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", cssClass);
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(4, "disabled", disabled);
            builder.AddMarkupContent(5, "<i class=\"bi " + iconClass + " me-1\" aria-hidden=\"true\"></i>");
            builder.AddContent(6, text);
            builder.CloseElement();
        }
    }
}
