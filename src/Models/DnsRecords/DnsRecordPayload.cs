/*
 * Typed fields for each DNS record option a record row can carry. Every kind is a sealed record
 * deriving from one abstract base, so a consumer can switch on the runtime type of a row's
 * Payload. A nullable member is a part the line may leave out.
 */
namespace DnsmasqWebUI.Models.DnsRecords;

/// <summary>
/// The fields of a record line, one record type per option.
/// </summary>
public abstract record DnsRecordPayload;

/// <summary>
/// Record equality compares list members such as Aliases by reference, so two payloads holding the
/// same items in different list instances are not equal.
/// </summary>
public sealed record CnamePayload(IReadOnlyList<string> Aliases, string Target, int? Ttl) : DnsRecordPayload;

public sealed record HostRecordPayload(IReadOnlyList<string> Owners, string? IPv4, string? IPv6, int? Ttl) : DnsRecordPayload;

public sealed record MxPayload(string Domain, string? Hostname, int? Preference) : DnsRecordPayload;

public sealed record PtrPayload(string Name, string? Target) : DnsRecordPayload;

public sealed record TxtPayload(string Name, string? Text) : DnsRecordPayload;

public sealed record SrvPayload(string ServiceName, string? Target, int? Port, int? Priority, int? Weight) : DnsRecordPayload;

/// <summary>
/// Order and Preference stay text here, unlike MxPayload's int? Preference, so this record applies
/// no numeric range to them.
/// </summary>
public sealed record NaptrPayload(string Name, string Order, string Preference, string Flags, string Service, string Regexp, string? Replacement) : DnsRecordPayload;

public sealed record CaaPayload(string Name, string Flags, string Tag, string Value) : DnsRecordPayload;

public sealed record DnsRrPayload(string Name, string RrNumber, string? HexData) : DnsRecordPayload;

public sealed record DynamicHostPayload(string Name, string? IPv4, string? IPv6, string Interface) : DnsRecordPayload;

public sealed record InterfaceNamePayload(string DnsName, string InterfaceSpec) : DnsRecordPayload;

public sealed record SynthDomainPayload(string Domain, string AddressRange, string? Prefix) : DnsRecordPayload;

public sealed record AuthZonePayload(string Domain, IReadOnlyList<string> SubnetsAndExcludes) : DnsRecordPayload;

/// <summary>
/// Serial is the only required part; the other SOA fields are null when absent.
/// </summary>
public sealed record AuthSoaPayload(string Serial, string? Hostmaster, string? Refresh, string? Retry, string? Expiry) : DnsRecordPayload;

public sealed record AuthSecServersPayload(IReadOnlyList<string> Domains) : DnsRecordPayload;

public sealed record AuthPeerPayload(IReadOnlyList<string> Ips) : DnsRecordPayload;
