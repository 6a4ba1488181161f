/*
 * Describes a repeatable option. Its value is the list of its item values, and its single source
 * is always null because each item carries its own source. It adds an edit behavior and a list
 * validator to the base descriptor.
 */
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Editing.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Validation.Abstractions;

namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

/// <summary>
/// A repeatable option: its value is the list of its items' values.
/// </summary>
public class EffectiveMultiValueConfigFieldDescriptor(
    string sectionId,
    string optionName,
    DnsmasqServiceStatus status,
    Func<DnsmasqServiceStatus, IReadOnlyList<ValueWithSource>> getItems,
    EffectiveConfigSingleValueValidator? validate,
    IMultiValueEditBehavior? behavior,
    IMultiValueOptionValidator? validator)
    : EffectiveConfigFieldDescriptor(sectionId, optionName, status, s => getItems(s).Select(i => i.Value).ToList(), _ => null, getItems, validate)
{
    /// <summary>
    /// GetValue here builds a new List&lt;string&gt; from the items on each call.
    /// </summary>
    public override bool IsMultiValue => true;

    public IMultiValueEditBehavior? Behavior { get; } = behavior;

    public IMultiValueOptionValidator? Validator { get; } = validator;
}
