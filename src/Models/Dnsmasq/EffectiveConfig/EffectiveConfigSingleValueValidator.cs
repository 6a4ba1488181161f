/*
 * Delegate that checks one value and returns a nullable message string.
 */
namespace DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

public delegate string? EffectiveConfigSingleValueValidator(object? value);
