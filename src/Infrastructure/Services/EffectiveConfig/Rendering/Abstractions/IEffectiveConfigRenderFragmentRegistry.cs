using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig.Abstractions;
using Microsoft.AspNetCore.Components;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Rendering.Abstractions;

/// <summary>
/// Builds composed render fragments per option and exposes the matching descriptor factories.
/// </summary>
public interface IEffectiveConfigRenderFragmentRegistry : IApplicationSingleton
{
    /// <summary>
    /// Composed view + edit fragment for a single-value option.
    /// </summary>
    RenderFragment<EffectiveConfigFieldDescriptor>? BuildFieldComponentFragment(string sectionId, string optionName);

    /// <summary>
    /// Variant with <paramref name="onValueChanged"/> for change propagation.
    /// </summary>
    RenderFragment<EffectiveConfigFieldDescriptor>? BuildFieldComponentFragment(
        string sectionId,
        string optionName,
        EventCallback<object?> onValueChanged);

    /// <summary>
    /// Accessor for the single-value descriptor factory of an option.
    /// </summary>
    EffectiveConfigDescriptorFactory GetDescriptorFactory(string sectionId, string optionName);

    /// <summary>
    /// Composed view + edit fragment for a multi-value option.
    /// </summary>
    RenderFragment<EffectiveConfigMultiDisplayContext>? BuildMultiFieldComponentFragment(
        string sectionId,
        string optionName,
        EventCallback<IReadOnlyList<string>?> onValuesChanged);

    /// <summary>
    /// Accessor for multi-value descriptor factories.
    /// </summary>
    EffectiveConfigMultiDescriptorFactory GetMultiDescriptorFactory(string sectionId, string optionName);
}
