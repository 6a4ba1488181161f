/*
 * Holds an option name, a title, and a function that turns a record row into preview text.
 */
using System;
using DnsmasqWebUI.Models.DnsRecords;

namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.DnsRecords;

public sealed record AdvancedRecordTemplate(string OptionName, string Title, Func<DnsRecordRow, string> PreviewBuilder);
