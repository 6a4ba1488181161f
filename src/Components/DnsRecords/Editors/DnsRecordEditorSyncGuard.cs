using DnsmasqWebUI.Models.DnsRecords;

namespace DnsmasqWebUI.Components.DnsRecords.Editors;

/// <summary>
/// Prevents re-seeding structured editors when the same existing row is passed again during edit mode.
/// </summary>
internal static class DnsRecordEditorSyncGuard
{
    /// <summary>
    /// Tracks the last bound record occurrence for an editor instance.
    /// </summary>
    /// <returns><c>true</c> when the editor should re-apply values from <paramref name="existing"/>; otherwise <c>false</c>.</returns>
    public static bool ShouldReseedFromExisting(ref string? lastBoundKey, DnsRecordRow? existing, string? identity = null)
    {
        // An existing row's Id takes precedence over identity. With neither, every call yields the
        // same key, so only the first call reseeds.
        var currentKey = existing?.Id ?? identity ?? "";
        if (string.Equals(lastBoundKey, currentKey, StringComparison.Ordinal))
            return false;

        // Stored before returning true so that a repeat call for the same occurrence returns
        // false.
        lastBoundKey = currentKey;
        return true;
    }
}
