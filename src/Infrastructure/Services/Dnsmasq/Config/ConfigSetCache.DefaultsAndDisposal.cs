/*
 * Holds the parts of ConfigSetCache that build an all-empty EffectiveConfigSources value, parse
 * optional integers from text, and release the cache's two watcher objects.
 * CreateDefaultEffectiveConfigSources gives a placeholder where every list-valued slot is an empty
 * array and every single-value slot is null. TryParseInt turns blank or unparsable text into null
 * instead of throwing. Dispose disposes and then clears each watcher field, so calling it again
 * does nothing more.
 */
using System;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Config.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
using DnsmasqWebUI.Infrastructure.Shell.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.Shell;
using Microsoft.Extensions.Logging;
namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Config
{
    public sealed partial class ConfigSetCache : IConfigSetCache, IApplicationSingleton, IDisposable
    {
        /// <summary>
        /// The arguments are positional, so their order must match the EffectiveConfigSources
        /// constructor exactly. Adding, removing or reordering a parameter there means changing
        /// this list at the same position, and a misplaced null or array may still compile if the
        /// types line up. List slots get Array.Empty, which is a shared, zero-length instance, so
        /// enumerating them yields nothing and needs no null check. Single-value slots get null,
        /// meaning unset. One empty ValueWithSource array sits among the trailing nulls, so that
        /// position holds a list-typed parameter.
        /// </summary>
        private static EffectiveConfigSources CreateDefaultEffectiveConfigSources() => new(
            null,
            Array.Empty<PathWithSource>(),
            null,
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            Array.Empty<ValueWithSource>(),
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            Array.Empty<ValueWithSource>(),
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null);
        /// <summary>
        /// Returns null rather than throwing, so callers can treat missing and malformed text the
        /// same way. A null result never holds a default such as zero.
        /// </summary>
        private static int? TryParseInt(string? value)
        {
            // Null, empty and whitespace-only strings return null without reaching int.TryParse.
            // For example, both "" and "   " give null.
            if (string.IsNullOrWhiteSpace(value)) return null;
            // int.TryParse fails on non-numeric text, decimals and values outside the Int32 range,
            // and each of those gives null. For example, " 42 " gives 42 and "-5" gives -5. "abc",
            // "4.2" and "3000000000" (above Int32.MaxValue) all give null.
            return int.TryParse(value.Trim(), out var n) ? n : null;
        }
        /// <summary>
        /// Releases only the watcher fields. It does nothing for a field that was never assigned or
        /// was already cleared.
        /// </summary>
        public void Dispose()
        {
            // The null-conditional call skips disposal when this watcher was never created.
            _watcherMain?.Dispose();
            // Clearing the field after disposal makes a repeated Dispose skip this object instead
            // of disposing it twice.
            _watcherMain = null;
            // Handled the same way as the main watcher, and independently of it, so one being null
            // does not stop the other from being disposed.
            _watcherManaged?.Dispose();
            // Leaves both fields null once Dispose completes.
            _watcherManaged = null;
        }
    }
}
