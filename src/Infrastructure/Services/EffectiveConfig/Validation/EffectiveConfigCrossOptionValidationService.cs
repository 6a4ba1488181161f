using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Validation.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Validation;

/// <summary>
/// Runs every registered cross-option rule and joins their issues.
/// </summary>
public sealed class EffectiveConfigCrossOptionValidationService(IEnumerable<IEffectiveConfigCrossOptionRule> rules)
    : IEffectiveConfigCrossOptionValidationService
{
    public IReadOnlyList<FieldIssue> Validate(DnsmasqServiceStatus status, IReadOnlyList<PendingOptionChange> pending)
    {
        var context = new EffectiveConfigCrossOptionContext(status, pending);
        return rules.SelectMany(r => r.Evaluate(context)).ToList();
    }
}
