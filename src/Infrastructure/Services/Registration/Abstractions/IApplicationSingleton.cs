namespace DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;

/// <summary>
/// Marker: Program registers each class carrying it under its application interfaces as
/// one instance for the whole application.
/// </summary>
public interface IApplicationSingleton
{
}
