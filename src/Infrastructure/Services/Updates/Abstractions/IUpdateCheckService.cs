using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;

namespace DnsmasqWebUI.Infrastructure.Services.Updates.Abstractions;

/// <summary>
/// Checks for a newer release and exposes the outcome for the UI.
/// </summary>
public interface IUpdateCheckService : IApplicationSingleton
{
    event EventHandler? ResultChanged;

    bool NewerVersionAvailable { get; }

    /// <summary>
    /// Tag and URL are nullable; read them only when a newer version is available.
    /// </summary>
    string? NewerVersionTag { get; }

    string? NewerVersionUrl { get; }

    /// <summary>
    /// Nullable, since no check may have run yet.
    /// </summary>
    DateTime? LastCheckTime { get; }

    bool LastCheckFailed { get; }

    string? LastCheckErrorMessage { get; }

    bool CheckInProgress { get; }

    Task CheckNowAsync();
}
