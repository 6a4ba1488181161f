using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Validation.Abstractions;

/// <summary>
/// Cross-option rule that can be evaluated independently of a view.
/// </summary>
public interface IEffectiveConfigCrossOptionRule : IApplicationMultiSingleton
{
    /// <summary>Stable rule identifier.</summary>
    string Id { get; }

    /// <summary>
    /// Checks conditions spanning several options; an empty list means no issues were found.
    /// </summary>
    IReadOnlyList<FieldIssue> Evaluate(EffectiveConfigCrossOptionContext context);
}
