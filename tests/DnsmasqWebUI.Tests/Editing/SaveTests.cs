/*
 * Drives the edit draft from recorded edits through to the files on disk. ApplyAsync writes the
 * managed files, runs dnsmasq's config test and, when that passes, runs the reload command. The
 * constructor writes a main file that pulls in a managed conf and a managed hosts file. Configure
 * points the app at a real dnsmasq binary and swaps the reload command for one that appends to a
 * "reloads" file, so a reload can be seen on disk. Session is created once per test and reused, so
 * every Commit and apply in a test acts on the same draft.
 */
using DnsmasqWebUI.Infrastructure.Client.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;
using DnsmasqWebUI.Models.Config;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;
using DnsmasqWebUI.Models.Hosts;
using Microsoft.Extensions.DependencyInjection;

namespace DnsmasqWebUI.Tests.Editing;

/// <summary>
/// Edits through one connection's draft and saves with the real dnsmasq --test.
/// </summary>
public class SaveTests : TempConfigTree
{
    /// <summary>
    /// A new scope gives this test its own edit session; caching it in _session keeps all later
    /// calls on that same draft.
    /// </summary>
    private IEffectiveConfigEditSession Session => _session ??= Services.CreateScope().ServiceProvider.GetRequiredService<IEffectiveConfigEditSession>();
    private IEffectiveConfigEditSession? _session;

    protected override void Configure(ApplicationOptions options)
    {
        base.Configure(options);
        options.DnsmasqPath = File.Exists("/usr/sbin/dnsmasq") ? "/usr/sbin/dnsmasq" : "dnsmasq";
        // The reload only appends "reloaded" to Root/reloads, so whether and how often it ran is
        // read from that file.
        options.ReloadCommand = $"echo reloaded >> '{Root}/reloads'";
    }

    public SaveTests()
    {
        // The address rule sits in the main file, not the managed one, so it is never rewritten by
        // a save.
        Write("dnsmasq.conf", "port=15398", "address=/ads.test/0.0.0.0", "conf-file=" + ManagedConf, "addn-hosts=" + ManagedHosts);
        // "# kept" is a comment that the save must leave in place.
        Write("managed/webui.conf", "# kept", "cache-size=150", "log-async=5");
        Write("managed/webui.hosts");
    }

    /// <summary>
    /// Records an edit the way a committed field would, with its old and new value, targeting the
    /// managed conf.
    /// </summary>
    private void Commit(string section, string option, object? oldValue, object? newValue) =>
        Session.Draft.TrackCommit(new EffectiveConfigEditCommittedArgs(section, option, oldValue, newValue, ManagedConf));

    [Fact]
    public async Task Save_writes_each_kind_of_option_and_the_hosts_file_then_reloads()
    {
        // One edit of each kind: a flag turned on, an integer changed, a value cleared to empty, a
        // list gaining an entry, plus one new hosts entry.
        Commit("hosts", "expand-hosts", false, true);
        Commit("cache", "cache-size", 150, 300);
        Commit("process", "log-async", "5", "");
        Commit("resolver", "address", new List<string> { "/ads.test/0.0.0.0" }, new List<string> { "/ads.test/0.0.0.0", "/track.test/0.0.0.0" });
        Session.Draft.SetManagedHostsDraft([], [new HostEntry { Address = "192.168.1.5", Names = ["nas", "nas.lan"], InlineComment = "storage" }], ManagedHosts);

        var result = await Session.Draft.ApplyAsync();

        Assert.True(result.Saved && result.Restarted && !result.IsValidateFailed, result.ValidationStdErr + result.RestartStdErr);
        // cache-size is rewritten in place, and the emptied log-async becomes a bare flag.
        // expand-hosts is appended. Only the added address entry is written, because the
        // /ads.test/ line stays in dnsmasq.conf.
        Assert.Equal(new[] { "# kept", "cache-size=300", "log-async", "expand-hosts", "address=/track.test/0.0.0.0" }, File.ReadAllLines(ManagedConf));
        Assert.Equal(new[] { "192.168.1.5 nas nas.lan # storage" }, File.ReadAllLines(ManagedHosts));
        // One backup for each written file, the conf and the hosts file, each named with a
        // trailing "~".
        Assert.Equal(2, result.Backups.Count);
        Assert.All(result.Backups, b => Assert.EndsWith("~", b.BackupPath));
        Assert.Equal("reloaded", File.ReadAllText(Path.Combine(Root, "reloads")).Trim());
        var status = await Get<IStatusClient>().GetStatusAsync();
        // The status read after the reload reports 300, so dnsmasq picked up the saved file.
        Assert.Equal(300, status!.EffectiveConfig!.CacheSize);
    }

    [Fact]
    public async Task A_value_dnsmasq_rejects_fails_the_save_and_restore_puts_the_file_back()
    {
        Commit("resolver", "server", new List<string>(), new List<string> { "not an address" });

        var result = await Session.Draft.ApplyAsync();

        // The file is written before dnsmasq checks it, so Saved is true even though validation
        // failed. The reload is skipped, and the rejected line stays in the file until the backups
        // are restored.
        Assert.True(result.Saved);
        Assert.True(result.IsValidateFailed);
        Assert.False(result.Restarted);
        Assert.NotEqual(0, result.ValidationExitCode);
        Assert.Contains("server=not an address", File.ReadAllLines(ManagedConf));
        Assert.False(File.Exists(Path.Combine(Root, "reloads")));

        var restore = await Get<IEffectiveConfigSaveService>().RestoreAsync(result.Backups);

        Assert.True(restore.Restored && restore.Restarted);
        // Restoring brings back the exact original lines, comment included.
        Assert.Equal(new[] { "# kept", "cache-size=150", "log-async=5" }, File.ReadAllLines(ManagedConf));
    }

    [Fact]
    public async Task A_blocking_issue_stops_the_save()
    {
        Commit("cache", "cache-size", 150, 300);
        // An Error-severity cross-option issue blocks the apply before anything is written.
        Session.Draft.SetCrossOptionIssues([new FieldIssue("cache", "cache-size", FieldIssueSeverity.Error, "too big")]);

        var result = await Session.Draft.ApplyAsync();

        Assert.False(result.Saved);
        Assert.Contains("cache-size=150", File.ReadAllLines(ManagedConf));
    }

    [Fact]
    public void Revert_drops_one_change_a_value_back_at_its_original_drops_it_and_discard_drops_all()
    {
        // Changed fires once per draft mutation: three commits, one revert, one commit back to the
        // original value and one discard make 6.
        var changes = 0;
        Session.Changed += () => changes++;
        Commit("cache", "cache-size", 150, 300);
        Commit("hosts", "expand-hosts", false, true);
        Commit("hosts", "no-hosts", false, true);

        Session.Draft.RevertChange("cache", "cache-size");
        // Committing no-hosts back to its original false removes its pending change instead of
        // adding one.
        Commit("hosts", "no-hosts", false, false);
        Assert.Equal(new[] { "expand-hosts" }, Session.Draft.PendingChanges.OfType<PendingOptionChange>().Select(c => c.OptionName));

        Session.Draft.DiscardAllDraft();
        Assert.Empty(Session.Draft.PendingChanges);
        Assert.Equal(6, changes);
    }

    [Fact]
    public async Task Page_editor_replaces_a_list_in_edit_mode_and_flags_bad_items()
    {
        // The editor and session come from the same new scope, and the assertions below show that
        // they share one draft.
        var scope = Services.CreateScope().ServiceProvider;
        var editor = scope.GetRequiredService<IEffectiveConfigPageEditor>();
        var session = scope.GetRequiredService<IEffectiveConfigEditSession>();
        var status = await Get<IStatusClient>().GetStatusAsync();
        var field = editor.Field("resolver", "address");

        // The effective values here come from dnsmasq.conf; one entry is appended to them.
        var values = editor.GetEffectiveMultiValues(status, field).Append("/track.test/0.0.0.0").ToList();
        editor.ReplaceMultiValues(status, field, values);

        Assert.True(session.Ui.IsEditMode);
        Assert.Equal(values, editor.GetEffectiveMultiValues(status, field));
        // The recorded old value is the effective list from before the replacement.
        Assert.Equal(new[] { "/ads.test/0.0.0.0" }, (IEnumerable<string>)session.Draft.PendingChanges.OfType<PendingOptionChange>().Single().OldValue!);

        editor.ReplaceMultiValues(status, editor.Field("process", "listen-address"), ["127.0.0.1", "nope"]);
        Assert.Equal("listen-address=nope: listen-address: 'nope' is not an IP address.", session.Draft.GetValidationSummary().Single().Message);
        Assert.True(session.Draft.HasBlockingValidationErrors());
    }
}
