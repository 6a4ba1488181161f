namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;

/// <summary>
/// The edit state of one connection, shared by every page: edit mode and the active field (Ui),
/// and the pending changes with their issues (Draft). Changed is raised after every change.
/// </summary>
public interface IEffectiveConfigEditSession
{
    IEffectiveConfigUiState Ui { get; }

    IEffectiveConfigDraft Draft { get; }

    event Action? Changed;
}
