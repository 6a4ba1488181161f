using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.UI.Notifications.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.AspNetCore.Components;

namespace DnsmasqWebUI.Components.EffectiveConfig;

/// <summary>
/// Orchestrates Save/Restore workflows using the save service +
/// <see cref="PendingDnsmasqChange"/> list.
/// </summary>
public partial class EffectiveConfigSaveFlow : ComponentBase
{
    [Parameter]
    public bool ShowModal { get; set; }

    [Parameter]
    public IReadOnlyList<PendingDnsmasqChange> PendingChanges { get; set; } = null!;

    [Parameter]
    public DnsmasqServiceStatus Status { get; set; } = null!;

    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>Forwarded to <see cref="EffectiveConfigSaveModal.OnReverted"/> for parent state updates.</summary>
    [Parameter]
    public EventCallback OnRevertedNotify { get; set; }

    /// <summary>Called after a successful Save (snapshot accepted) so the parent can reload status and backup list.</summary>
    [Parameter]
    public EventCallback OnSaveCompleted { get; set; }

    /// <summary>After save/validate failure: leave this flow's modal open and return to the config editor (Save modal closes).</summary>
    [Parameter]
    public EventCallback OnContinueEditingAfterSavedFailure { get; set; }

    /// <summary>Close Save modal and exit edit mode (discard session changes) when user chooses Close on failures after a write.</summary>
    [Parameter]
    public EventCallback OnCloseAndEndEdit { get; set; }

    [Parameter]
    public IEffectiveConfigEditSession Session { get; set; } = null!;

    [Inject] private INotificationService NotificationService { get; set; } = null!;
    [Inject] private IEffectiveConfigSaveService SaveService { get; set; } = null!;

    private SaveUiState _saveState = SaveUiState.Review;
    private EffectiveConfigSaveResult? _saveResult;
    private EffectiveConfigRestoreResult? _restoreResult;

    public enum SaveUiState
    {
        Review,
        Saving,
        WriteFailed,
        ValidateFailed,
        ReloadFailed,
        RestoreInProgress,
        RestoreFailed
    }

    /// <summary>
    /// Results from a finished save or restore are kept only while the modal is shown, so reopening
    /// it always starts at Review with no stale outcome.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Reset state while the Save modal is closed.
        if (ShowModal)
        {
            return;
        }

        _saveState = SaveUiState.Review;
        _saveResult = null;
        _restoreResult = null;
    }

    private async Task HandleReverted()
    {
        if (OnRevertedNotify.HasDelegate)
        {
            await OnRevertedNotify.InvokeAsync();
        }

        // Keep flow rendering consistent (defensive) while parent also re-renders.
        await InvokeAsync(StateHasChanged);
    }

    private async Task HandleSave()
    {
        // An empty draft gives nothing to write, so Save does nothing and the state stays as it
        // is.
        if (Session.Draft.PendingChanges.Count == 0)
        {
            return;
        }

        if (Session.Draft.HasBlockingValidationErrors())
        {
            NotificationService.ShowError("Fix validation errors before saving.");
            return;
        }

        // Saving is set and rendered before the await so the modal shows progress while ApplyAsync
        // runs.
        _saveState = SaveUiState.Saving;
        _saveResult = null;
        _restoreResult = null;
        await InvokeAsync(StateHasChanged);

        var outcome = await Session.Draft.ApplyAsync();
        _saveResult = outcome;
        if (outcome.Saved)
        {
            // Once the write has succeeded the draft takes the applied values even if validation
            // or restart failed; edit mode is left only when both went through.
            Session.Draft.AcceptAppliedChanges();
            if (!outcome.IsValidateFailed && outcome.Restarted)
            {
                Session.Ui.ExitEditMode();
            }
            else
            {
                Session.Ui.EnterEditMode();
            }
        }

        // Update UI state and close the modal so the per-option editor can re-render with draft values.
        if (outcome.Saved && outcome.Restarted)
        {
            var successMessage = outcome.UserMessage ?? "Config saved and dnsmasq restarted.";
            NotificationService.ShowSuccess(successMessage);

            _saveState = SaveUiState.Review;
            _saveResult = null;

            await OnClose.InvokeAsync();
            await OnSaveCompleted.InvokeAsync();
            return;
        }

        // Keep modal open so the user can decide how to resolve the failure.
        if (outcome.Saved && outcome.IsValidateFailed)
        {
            _saveState = SaveUiState.ValidateFailed;
        }
        else if (outcome.Saved && !outcome.Restarted)
        {
            _saveState = SaveUiState.ReloadFailed;
        }
        else if (!outcome.Saved)
        {
            _saveState = SaveUiState.WriteFailed;
        }
        else
        {
            _saveState = SaveUiState.Review;
        }

        await InvokeAsync(StateHasChanged);
    }

    private async Task HandleRestoreBackups(IReadOnlyList<DnsmasqManagedBackup> backups)
    {
        // A null or empty selection restores nothing and leaves the modal state untouched.
        if (backups is null || backups.Count == 0)
        {
            return;
        }

        _saveState = SaveUiState.RestoreInProgress;
        _restoreResult = null;
        await InvokeAsync(StateHasChanged);

        var restore = await SaveService.RestoreAsync(backups);
        _restoreResult = restore;

        // A restore that copied files but failed to restart still syncs the draft and leaves edit
        // mode, because the disk content has changed either way.
        if (restore.Restored)
        {
            // RestoreAsync copies managed files onto disk; sync session Draft with loaded content,
            // clear pending overrides and validation state (same apply semantics as Save).
            Session.Draft.AcceptAppliedChanges();
            Session.Ui.ExitEditMode();
        }

        // Update UI state.
        if (restore.Restored && restore.Restarted)
        {
            var successMessage = restore.UserMessage ?? "Backup restored and dnsmasq restarted.";
            NotificationService.ShowSuccess(successMessage);

            _saveState = SaveUiState.Review;
            _saveResult = null;
            _restoreResult = null;

            await OnCloseAndEndEdit.InvokeAsync();
            await OnSaveCompleted.InvokeAsync();
            return;
        }

        // Any result other than restored and restarted, including a restore that wrote files but
        // did not restart, ends in RestoreFailed.
        _saveState = SaveUiState.RestoreFailed;

        await InvokeAsync(StateHasChanged);
    }

    private async Task HandleContinueEditing()
    {
        // After a write, validate and reload failures return to the editor; for other states
        // Continue only closes the modal.
        if (_saveState is SaveUiState.ValidateFailed or SaveUiState.ReloadFailed)
        {
            await OnContinueEditingAfterSavedFailure.InvokeAsync();
        }
        else
        {
            await OnClose.InvokeAsync();
        }
    }

    private async Task HandleCloseAndEndEdit()
    {
        await OnCloseAndEndEdit.InvokeAsync();
        // The parent is told to reload only when files on disk were changed by the failed save.
        if (_saveState is SaveUiState.ValidateFailed or SaveUiState.ReloadFailed)
        {
            await OnSaveCompleted.InvokeAsync();
        }
    }
}
