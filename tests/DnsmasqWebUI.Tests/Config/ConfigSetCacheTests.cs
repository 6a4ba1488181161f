/*
 * Checks how a temporary config tree is read. The tests cover the order in which files load
 * through conf-file and conf-dir, the file and line recorded for each value, which values are
 * read-only, the defaults when no main file exists, and a new snapshot after a file changes.
 */
using DnsmasqWebUI.Infrastructure.Client.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Config.Abstractions;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Tests.Config;

public class ConfigSetCacheTests : TempConfigTree
{
    [Fact]
    public async Task Config_files_come_in_dnsmasq_load_order()
    {
        // The conf-dir suffixes follow dnsmasq: "conf.d,.bak" skips files ending in .bak, and
        // "only.d,*.conf" takes only .conf files.
        Write("dnsmasq.conf", "conf-file=extra.conf", "conf-dir=conf.d,.bak", "conf-dir=only.d,*.conf", "conf-file=managed/webui.conf");
        // Pulls the main file in again, and the expected list still shows dnsmasq.conf only once.
        Write("extra.conf", "conf-file=dnsmasq.conf");
        Write("conf.d/b.conf");
        Write("conf.d/a.conf");
        Write("conf.d/skip.bak");
        // Like skip.bak, the backup (~), hidden (.) and #…# files are missing from the expected
        // list.
        Write("conf.d/old.conf~");
        Write("conf.d/.hidden");
        Write("conf.d/#edit#");
        Write("only.d/x.conf");
        Write("only.d/y.txt");
        Write("managed/webui.conf");

        var set = await Get<IConfigSetClient>().GetConfigSetAsync();

        // a.conf comes before b.conf even though b was written first, and only the managed file
        // carries IsManaged.
        Assert.Equal(
            new[] { ("dnsmasq.conf", DnsmasqConfFileSource.Main, false), ("extra.conf", DnsmasqConfFileSource.ConfFile, false),
                    ("conf.d/a.conf", DnsmasqConfFileSource.ConfDir, false), ("conf.d/b.conf", DnsmasqConfFileSource.ConfDir, false),
                    ("only.d/x.conf", DnsmasqConfFileSource.ConfDir, false), ("managed/webui.conf", DnsmasqConfFileSource.ConfFile, true) },
            set!.Files.Select(f => (Path.GetRelativePath(Root, f.Path), f.Source, f.IsManaged)));
    }

    [Fact]
    public void Values_carry_their_file_and_line_and_only_the_managed_file_is_editable()
    {
        // The '#' inside quotes stays part of the txt-record value, while the trailing comment
        // after the address is dropped.
        Write("dnsmasq.conf", "# comment", "no-hosts", "cache-size=150", "address=/ads.test/0.0.0.0 # trailing comment",
            "txt-record=t.test,\"a # b\"", "conf-file=managed/webui.conf");
        Write("managed/webui.conf", "cache-size=300", "address=/track.test/0.0.0.0", "log-queries");

        var snapshot = Get<IConfigSetCache>().GetSnapshot();

        Assert.True(snapshot.Config.NoHosts);
        Assert.Equal(new ConfigValueSource(MainConf, 2, true), snapshot.Sources.NoHosts);
        Assert.Equal(300, snapshot.Config.CacheSize);
        // The managed value of 300 wins over the main file's 150 and stays editable.
        Assert.Equal(new ConfigValueSource(ManagedConf, 1, false), snapshot.Sources.CacheSize);
        // A flag with no value reads as an empty string and not as null.
        Assert.Equal("", snapshot.Config.LogQueries);
        Assert.Equal(new[] { "/ads.test/0.0.0.0", "/track.test/0.0.0.0" }, snapshot.Config.AddressValues);
        Assert.Equal(new[] { true, false }, snapshot.Sources.AddressValues.Select(v => v.Source!.IsReadOnly));
        Assert.Equal(new[] { "t.test,\"a # b\"" }, snapshot.Config.TxtRecordValues);
        Assert.Equal($"Read-only: set in {MainConf}:2. Edit that file to change it.", snapshot.Sources.NoHosts.GetReadOnlyTooltip());
    }

    /// <summary>
    /// No file is written, yet the set still lists the main path.
    /// </summary>
    [Fact]
    public void Without_a_main_file_every_value_is_at_its_default()
    {
        var snapshot = Get<IConfigSetCache>().GetSnapshot();

        Assert.Equal(MainConf, snapshot.Set.Files.Single().Path);
        Assert.Null(snapshot.Config.CacheSize);
        Assert.Empty(snapshot.Sources.AddressValues);
        Assert.Null(snapshot.Sources.ExpandHosts);
    }

    [Fact]
    public async Task A_changed_file_is_read_again_for_the_next_snapshot()
    {
        Write("dnsmasq.conf", "cache-size=150");
        var cache = Get<IConfigSetCache>();
        Assert.Equal(150, cache.GetSnapshot().Config.CacheSize);

        Write("dnsmasq.conf", "cache-size=200");

        // Polls for up to 50 × 100 ms = 5 s, because the new content is not expected on the very
        // next call.
        for (var i = 0; i < 50 && cache.GetSnapshot().Config.CacheSize != 200; i++)
            await Task.Delay(100);
        Assert.Equal(200, cache.GetSnapshot().Config.CacheSize);
    }
}
