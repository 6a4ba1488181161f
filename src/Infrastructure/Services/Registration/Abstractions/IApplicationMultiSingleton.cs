namespace DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;

/// <summary>
/// Marker: Program registers each class carrying it under its application interfaces as
/// a singleton registered beside every other implementation of its interfaces, so IEnumerable of the interface sees them all.
/// </summary>
public interface IApplicationMultiSingleton
{
}
