/*
 * Converts a srv-host value into a row and back. Parse reads up to five fields, keeps an empty
 * target as null and keeps numbers only when they parse as integers from 0 to 65535. Serialize
 * writes the fields back, dropping empty trailing ones.
 */
using System.Globalization;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.DnsRecords;
using static DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.DnsRecordCodecHelpers;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;

/// <summary>
/// Handles <c>srv-host=_service._prot.domain[,target[,port[,priority[,weight]]]]</c>.
/// </summary>
internal sealed class SrvHostRecordCodec : IDnsRecordDirectiveCodec
{
    public string OptionName => "srv-host";
    public DnsRecordFamily Family => DnsRecordFamily.Srv;

    public DnsRecordRow Parse(ValueWithSource sourceValue, int indexInOption)
    {
        var f = Fields(sourceValue.Value, 5);
        // Text that is empty, not an integer, or out of range becomes null. For example, a port of
        // "70000" gives a null Port.
        int? Number(string text) => int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) && n is >= 0 and <= 65535 ? n : null;
        var payload = new SrvPayload(f[0], NullIfEmpty(f[1]), Number(f[2]), Number(f[3]), Number(f[4]));
        // For example, "_sip._tcp.x,host,5060,10" summarizes as "_sip._tcp.x → host:5060 (priority
        // 10, weight 0)": a missing weight shows as 0.
        var summary = payload.Target is null
            ? $"{payload.ServiceName} (no target)"
            : $"{payload.ServiceName} → {payload.Target}{(payload.Port is { } port ? ":" + port : "")}"
                + (payload.Priority is { } p ? $" (priority {p}, weight {payload.Weight ?? 0})" : "");
        return BaseRow(OptionName, Family, indexInOption, sourceValue.Value, sourceValue.Source, payload, summary);
    }

    public string Serialize(DnsRecordRow row)
    {
        var p = (SrvPayload)row.Payload;
        string? N(int? n) => n?.ToString(CultureInfo.InvariantCulture);
        // Inner empty fields are kept, so target "h", no port and priority 5 give "svc,h,,5".
        return JoinTrimmed(p.ServiceName, p.Target, N(p.Port), N(p.Priority), N(p.Weight));
    }
}
