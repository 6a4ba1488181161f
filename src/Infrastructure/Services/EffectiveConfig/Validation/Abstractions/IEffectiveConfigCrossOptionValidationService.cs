using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Validation.Abstractions;

/// <summary>
/// Produces a flat <see cref="FieldIssue"/> list from status + pending changes.
/// </summary>
public interface IEffectiveConfigCrossOptionValidationService : IApplicationSingleton
{
    /// <summary>
    /// Takes status and pending changes together, so issues can reflect edits not yet saved.
    /// </summary>
    IReadOnlyList<FieldIssue> Validate(
        DnsmasqServiceStatus status,
        IReadOnlyList<PendingOptionChange> pending);
}
