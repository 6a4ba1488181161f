/*
 * Checks values of the cache-rr option: single values always pass, while each multi-item value
 * must be a non-empty comma-separated list whose entries all pass the RR-type syntax check. The
 * first problem found comes back as a message, and null means valid.
 */
using System;
using DnsmasqWebUI.Infrastructure.Serialization.Parsers.EffectiveConfig;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Validation.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Validation.Handlers;

public sealed class CacheRrSemanticHandler : IOptionSemanticHandler, IApplicationMultiSingleton
{
    public bool CanHandle(string optionName)
    {
        return optionName == "cache-rr";
    }

    public string? ValidateSingle(object? value)
    {
        return null;
    }

    public string? ValidateMultiItem(string? value)
    {
        // Null is treated like empty, so null and whitespace-only input both get the empty-value
        // message.
        var text = (value ?? string.Empty).Trim();

        if (text.Length == 0)
        {
            return "cache-rr value cannot be empty.";
        }

        // Pieces are trimmed, so "A, ,TXT" or a trailing comma yields an empty entry, which is
        // rejected below.
        var parts = text.Split(',', StringSplitOptions.TrimEntries);

        foreach (var part in parts)
        {
            if (part.Length == 0)
            {
                return "cache-rr list cannot contain empty RR-type.";
            }

            if (!DnsmasqRrTypeSyntax.IsValidRrType(part))
            {
                return "cache-rr RR-type must be a name (e.g. A, TXT, ANY) or decimal number.";
            }
        }

        return null;
    }
}
