using DnsmasqWebUI.Models.Dnsmasq;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;

/// <summary>
/// Lets a page (DNS records, filters) edit options of the shared draft: every edit enters edit
/// mode, so the section offers Save.
/// </summary>
public interface IEffectiveConfigPageEditor
{
    void EnsureEditMode();

    EffectiveConfigFieldRef Field(string sectionId, string optionName);

    void ClearFieldIssues(EffectiveConfigFieldRef field);

    /// <summary>The pending list of a repeatable option, else its values on disk.</summary>
    IReadOnlyList<string> GetEffectiveMultiValues(DnsmasqServiceStatus? status, EffectiveConfigFieldRef field);

    /// <summary>The pending value of an option, else its value on disk.</summary>
    object? GetEffectiveValue(DnsmasqServiceStatus? status, EffectiveConfigFieldRef field);

    void ReplaceMultiValues(DnsmasqServiceStatus? status, EffectiveConfigFieldRef field, IReadOnlyList<string> values);

    void SetSingleValue(DnsmasqServiceStatus? status, EffectiveConfigFieldRef field, object? value);

    void Activate(EffectiveConfigFieldRef field);
}
