namespace DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;

/// <summary>
/// Marker: Program registers each class carrying it under its application interfaces as
/// one instance per circuit (per browser connection).
/// </summary>
public interface IApplicationScopedService
{
}
