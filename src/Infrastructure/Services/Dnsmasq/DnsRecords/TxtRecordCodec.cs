/*
 * Parses a txt-record value into a name and an optional text, splitting only once so the text
 * keeps its own commas, and Serialize rejoins the two with a single comma.
 */
namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;

using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.DnsRecords;

/// <summary>
/// Handles <c>txt-record=name[,text]</c> — splits on the FIRST comma only
/// (the TXT text itself can contain commas, e.g. SPF policy strings like
/// <c>v=spf1 a:foo,bar ~all</c>).
/// </summary>
internal sealed class TxtRecordCodec : IDnsRecordDirectiveCodec
{
    public string OptionName => "txt-record";
    public DnsRecordFamily Family => DnsRecordFamily.Txt;

    public DnsRecordRow Parse(ValueWithSource sourceValue, int indexInOption)
    {
        string trimmed = sourceValue.Value.Trim();
        string name;
        string? text;
        if (!trimmed.Contains(','))
        {
            name = trimmed;
            text = null;
        }
        else
        {
            // Example: " host , a,b " trims to "host , a,b", the first comma is at index 5, and
            // the split gives name "host" and text "a,b".
            int comma = trimmed.IndexOf(',');
            name = trimmed.Substring(0, comma).Trim();
            text = trimmed[(comma + 1)..].Trim();
            // A value that ends in a bare comma, such as "host,", stores null text, so Serialize
            // writes back just "host".
            if (text.Length == 0) text = null;
        }
        string display = text != null ? $"{name}: {text}" : name;

        return DnsRecordCodecHelpers.BaseRow(OptionName, Family, indexInOption, sourceValue.Value, sourceValue.Source,
            new TxtPayload(name, text), display);
    }

    public string Serialize(DnsRecordRow row)
    {
        var payload = (TxtPayload)row.Payload;
        return string.IsNullOrEmpty(payload.Text) ? payload.Name : $"{payload.Name},{payload.Text}";
    }
}
