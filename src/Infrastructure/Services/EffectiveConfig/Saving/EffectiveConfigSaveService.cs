/*
 * Writes the draft to disk and puts it into effect. For option changes, SaveAsync rewrites the
 * managed conf file using a fresh config snapshot, which shows which list items read-only files
 * already supply. For the last hosts change, it rewrites the managed hosts file, backing up each
 * file before writing it. It then runs the dnsmasq validation and reloads only when that passes.
 * An I/O, access or configuration error returns a message together with the backups made so far.
 * The config cache is invalidated in every case. RestoreAsync copies the backups back over their
 * targets and reloads.
 */
using DnsmasqWebUI.Infrastructure.Client.Abstractions;
using DnsmasqWebUI.Infrastructure.Serialization.Parsers.DnsmasqConfig;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Config.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Validation.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;
using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;
using DnsmasqWebUI.Models.Config;
using DnsmasqWebUI.Models.Dnsmasq;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Saving;

/// <summary>
/// Saves the draft: backs up and rewrites the managed conf file (each changed option's lines by
/// its write behaviour, other lines kept) and the managed hosts file, checks the result with
/// dnsmasq --test and runs the reload command. Backups sit beside their file under a name ending
/// in '~', which dnsmasq's conf-dir skips.
/// </summary>
public sealed class EffectiveConfigSaveService(
    IOptions<ApplicationOptions> options,
    IConfigSetCache configSetCache,
    IDnsmasqConfigValidator validator,
    IReloadClient reloadClient,
    ILogger<EffectiveConfigSaveService> logger) : IEffectiveConfigSaveService, IApplicationSingleton
{
    public async Task<EffectiveConfigSaveResult> SaveAsync(IReadOnlyList<PendingDnsmasqChange> changes)
    {
        // Declared outside the try, so a failure result can list the backups already taken and
        // RestoreAsync can undo a partial save.
        var backups = new List<DnsmasqManagedBackup>();
        try
        {
            var optionChanges = changes.OfType<PendingOptionChange>().ToList();
            if (optionChanges.Count > 0)
            {
                // Throwing here falls into the catch below, which turns it into a user message.
                var managed = options.Value.ManagedFilePath
                    ?? throw new InvalidOperationException("No managed config file is set (Application:ManagedFilePath).");
                // A missing managed file starts as an empty list, so every new line is appended.
                var lines = File.Exists(managed) ? File.ReadAllLines(managed).ToList() : [];
                var snapshot = configSetCache.GetSnapshot();
                // Used only by ManagedShare to find the list items that read-only files supply.
                var status = new DnsmasqServiceStatus { EffectiveConfig = snapshot.Config, EffectiveConfigSources = snapshot.Sources };
                // Changes are applied one after another to the same line list.
                foreach (var change in optionChanges)
                    Apply(lines, change, status);
                // The backup is taken just before the write, so it holds the file as it was.
                backups.Add(Backup(managed, DnsmasqManagedTargetKind.ManagedConfig));
                Write(managed, lines);
            }
            // Only the last hosts change is written.
            if (changes.OfType<PendingManagedHostsChange>().LastOrDefault() is { } hosts)
            {
                backups.Add(Backup(hosts.ManagedHostsFilePath, DnsmasqManagedTargetKind.ManagedHosts));
                // If this write fails after the conf file was written, the conf file stays
                // rewritten and both backups are returned.
                Write(hosts.ManagedHostsFilePath, hosts.NewEntries.Select(HostsFileLineParser.FormatLine).ToList());
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            logger.LogError(e, "Saving the managed files failed");
            return new EffectiveConfigSaveResult { UserMessage = "Could not write the managed files: " + e.Message, Backups = backups };
        }
        finally
        {
            // Runs on failure too, because the conf file may already be rewritten.
            configSetCache.Invalidate();
        }

        // A failed check leaves the new files in place, returning IsValidateFailed and the backups
        // so they can be restored.
        var validation = await validator.ValidateAsync();
        var result = new EffectiveConfigSaveResult
        {
            Saved = true,
            Backups = backups,
            ValidationExitCode = validation.ExitCode,
            ValidationStdOut = validation.StdOut,
            ValidationStdErr = validation.StdErr
        };
        if (!validation.Success)
            return result with { IsValidateFailed = true, UserMessage = validation.UserMessage };

        var reload = await reloadClient.ReloadAsync();
        logger.LogInformation("Saved the managed files; reload exit code {ExitCode}", reload.ExitCode);
        return result with
        {
            Restarted = reload.Success,
            UserMessage = reload.Success ? "Config saved and dnsmasq reloaded." : "Config saved, but the reload command failed.",
            RestartExitCode = reload.ExitCode,
            RestartStdOut = reload.StdOut,
            RestartStdErr = reload.StdErr
        };
    }

    public async Task<EffectiveConfigRestoreResult> RestoreAsync(IReadOnlyList<DnsmasqManagedBackup> backups)
    {
        try
        {
            // Copies in list order; if a copy fails, the earlier targets stay restored and
            // Restored is not set.
            foreach (var backup in backups)
                File.Copy(backup.BackupPath, backup.TargetPath, overwrite: true);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return new EffectiveConfigRestoreResult { UserMessage = "Could not restore the backups: " + e.Message };
        }
        finally
        {
            configSetCache.Invalidate();
        }
        // Reloads even for an empty backup list.
        var reload = await reloadClient.ReloadAsync();
        return new EffectiveConfigRestoreResult
        {
            Restored = true,
            Restarted = reload.Success,
            UserMessage = reload.Success ? "Backups restored and dnsmasq reloaded." : "Backups restored, but the reload command failed.",
            RestartExitCode = reload.ExitCode,
            RestartStdErr = reload.StdErr
        };
    }

    /// <summary>
    /// Replaces the option's lines in the managed file (at the place of the first one, else at
    /// the end) with the lines for its new value.
    /// </summary>
    private static void Apply(List<string> lines, PendingOptionChange change, DnsmasqServiceStatus status)
    {
        var behavior = EffectiveConfigWriteSemantics.GetBehavior(change.OptionName);
        var keys = EffectiveConfigWriteSemantics.GetInversePairKeys(change.OptionName) is { } pair
            ? new[] { pair.PositiveKey, pair.NegativeKey }
            : [change.OptionName];
        // The index is found before the removal, and every removed line sits at or after it, so it
        // stays valid. For example, ["a","cache-size=100","b","cache-size=200"] set to 300 becomes
        // ["a","cache-size=300","b"].
        var first = lines.FindIndex(l => DnsmasqConfIncludeParser.TryParseLine(l, out var key, out _) && keys.Contains(key));
        lines.RemoveAll(l => DnsmasqConfIncludeParser.TryParseLine(l, out var key, out _) && keys.Contains(key));
        lines.InsertRange(first >= 0 ? first : lines.Count, LinesFor(change.OptionName, change.NewValue, behavior, keys, status));
    }

    private static IEnumerable<string> LinesFor(string option, object? value, EffectiveConfigWriteBehavior behavior, string[] keys, DnsmasqServiceStatus status) =>
        behavior switch
        {
            EffectiveConfigWriteBehavior.Flag => value is true ? [option] : [],
            EffectiveConfigWriteBehavior.InversePair => value switch
            {
                ExplicitToggleState.Enabled => [keys[0]],
                ExplicitToggleState.Disabled => [keys[^1]],
                _ => []
            },
            EffectiveConfigWriteBehavior.MultiValue or EffectiveConfigWriteBehavior.MultiKeyOnlyOrValue =>
                ManagedShare(option, value as IEnumerable<string> ?? [], status).Select(v => Line(option, v)),
            _ => value is null ? [] : [Line(option, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? "")]
        };

    private static string Line(string option, string value) => value.Length == 0 ? option : option + "=" + value;

    /// <summary>The items of a list that read-only files do not already supply.</summary>
    private static IEnumerable<string> ManagedShare(string option, IEnumerable<string> values, DnsmasqServiceStatus status)
    {
        // The read-only items act as a multiset: each one cancels a single matching value. For
        // example, read-only ["a"] with values ["a","a","b"] writes "a" and "b".
        var readOnly = (EffectiveConfigOptionAccessors.Get(option)?.GetItems?.Invoke(status) ?? [])
            .Where(i => i.Source?.IsReadOnly == true)
            .Select(i => i.Value)
            .ToList();
        foreach (var value in values)
        {
            if (!readOnly.Remove(value))
                yield return value;
        }
    }

    private static DnsmasqManagedBackup Backup(string target, DnsmasqManagedTargetKind kind)
    {
        // The name carries a local timestamp down to milliseconds and ends in '~'.
        var backup = $"{target}.{DateTime.Now:yyyyMMdd-HHmmss-fff}.bak~";
        // Creates the folder, so a target in a folder that does not exist yet can be backed up and
        // written.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(target))!);
        if (File.Exists(target))
            File.Copy(target, backup);
        else
            File.WriteAllText(backup, "");
        return new DnsmasqManagedBackup(target, backup, kind);
    }

    private static void Write(string target, IReadOnlyList<string> lines)
    {
        // Written beside the target and then moved over it, so the target is swapped in by a move
        // instead of being rewritten in place.
        var temp = target + ".tmp~";
        File.WriteAllLines(temp, lines);
        File.Move(temp, target, overwrite: true);
    }
}
