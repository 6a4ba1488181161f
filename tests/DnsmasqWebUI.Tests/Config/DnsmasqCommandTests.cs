/*
 * Runs the installed dnsmasq and real shell commands through the status, validation and reload
 * clients. Each test sets the private fields before its first Get. Configure runs when the options
 * are first resolved, so the fields decide the dnsmasq path and the reload and status commands.
 */
using DnsmasqWebUI.Infrastructure.Client.Abstractions;
using DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Validation.Abstractions;
using DnsmasqWebUI.Models.Config;

namespace DnsmasqWebUI.Tests.Config;

/// <summary>
/// Runs the real dnsmasq (Debian's dnsmasq-base) and real shell commands.
/// </summary>
public class DnsmasqCommandTests : TempConfigTree
{
    /// <summary>
    /// Uses the usual Debian location when it exists and otherwise leaves the lookup to the PATH.
    /// </summary>
    private string _dnsmasqPath = File.Exists("/usr/sbin/dnsmasq") ? "/usr/sbin/dnsmasq" : "dnsmasq";
    private string? _reloadCommand;
    private string? _statusCommand;

    protected override void Configure(ApplicationOptions options)
    {
        base.Configure(options);
        options.DnsmasqPath = _dnsmasqPath;
        options.ReloadCommand = _reloadCommand;
        options.StatusCommand = _statusCommand;
    }

    [Fact]
    public async Task Status_reads_the_installed_dnsmasq_and_the_status_command()
    {
        Write("dnsmasq.conf", "expand-hosts", "addn-hosts=" + ManagedHosts);
        // Exits with 3, yet the status is still read from stdout, as the "inactive" assertion
        // shows.
        _statusCommand = "echo inactive; exit 3";
        _reloadCommand = "true";

        var status = (await Get<IStatusClient>().GetStatusAsync())!;

        Assert.Matches(@"^2\.\d+", status.DnsmasqVersion);
        Assert.Null(status.DnsmasqVersionError);
        Assert.True(status.DnsmasqVersionSupported);
        Assert.True(status.DnsmasqSupportsDhcp);
        Assert.Equal("inactive", status.DnsmasqStatus);
        Assert.True(status.ReloadCommandConfigured);
        Assert.True(status.MainConfigPathExists);
        // Only dnsmasq.conf is written here, so the managed file does not exist.
        Assert.False(status.ManagedFilePathExists);
        Assert.True(status.EffectiveConfig!.ExpandHosts);
        Assert.Equal(new[] { ManagedHosts }, status.AddnHostsPaths);
        // The addn-hosts line lives in dnsmasq.conf, so its source is read-only.
        Assert.True(status.EffectiveConfigSources!.AddnHostsPaths[0].Source!.IsReadOnly);
    }

    [Fact]
    public async Task Status_without_dnsmasq_gives_the_version_error_and_keeps_every_feature()
    {
        _dnsmasqPath = Path.Combine(Root, "no-such-dnsmasq");

        var status = (await Get<IStatusClient>().GetStatusAsync())!;

        Assert.Null(status.DnsmasqVersion);
        // 127 is the shell's exit code for a command it cannot find.
        Assert.StartsWith($"Could not run {_dnsmasqPath} --version (exit 127)", status.DnsmasqVersionError);
        // Without a version to check, every optional feature still counts as supported.
        Assert.True(status.DnsmasqSupportsDhcp && status.DnsmasqSupportsTftp && status.DnsmasqSupportsDnssec && status.DnsmasqSupportsDbus);
        Assert.Equal("unknown", status.DnsmasqStatus);
        Assert.False(status.ReloadCommandConfigured);
    }

    [Fact]
    public async Task Dnsmasq_test_accepts_a_good_config_and_rejects_a_bad_one()
    {
        Write("dnsmasq.conf", "port=15399", "conf-file=" + ManagedConf);
        Write("managed/webui.conf", "cache-size=100");
        var validator = Get<IDnsmasqConfigValidator>();

        var good = await validator.ValidateAsync();
        Write("managed/webui.conf", "cache-size=100", "no-such-option=1");
        var bad = await validator.ValidateAsync();

        Assert.True(good.Success && good.Attempted);
        Assert.False(bad.Success);
        Assert.True(bad.Attempted);
        Assert.Contains("line 2", bad.StdErr);
    }

    [Fact]
    public async Task Reload_runs_the_command_and_reports_its_exit_and_output()
    {
        _reloadCommand = "echo reloading; echo 'no such unit' >&2; exit 5";

        var result = await Get<IReloadClient>().ReloadAsync();

        // Fails with exit 5, and stdout and stderr keep the trailing newline that echo writes.
        Assert.Equal(new DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Reload.Abstractions.ReloadResult(false, 5, "reloading\n", "no such unit\n"), result);
    }
}
