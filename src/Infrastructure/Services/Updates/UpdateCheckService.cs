using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json.Serialization;
using DnsmasqWebUI.Infrastructure.Services.Updates.Abstractions;
using DnsmasqWebUI.Models.Config;
using Microsoft.Extensions.Options;

namespace DnsmasqWebUI.Infrastructure.Services.Updates;

/// <summary>
/// Reads the latest-release document at <see cref="ApplicationOptions.UpdateCheckUrl"/> and
/// compares its tag with this build's version.
/// </summary>
public class UpdateCheckService(IHttpClientFactory httpClientFactory, IOptions<ApplicationOptions> options) : IUpdateCheckService
{
    /// <summary>The informational version cut at '+', as the footer shows it.</summary>
    private static readonly string CurrentVersion =
        (typeof(UpdateCheckService).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "0")
        .Split('+')[0];

    public event EventHandler? ResultChanged;

    public bool NewerVersionAvailable { get; private set; }

    public string? NewerVersionTag { get; private set; }

    public string? NewerVersionUrl { get; private set; }

    /// <summary>UTC time of the last check that succeeded.</summary>
    public DateTime? LastCheckTime { get; private set; }

    public bool LastCheckFailed { get; private set; }

    public string? LastCheckErrorMessage { get; private set; }

    public bool CheckInProgress { get; private set; }

    /// <summary>Never throws: a failure is reported through LastCheckFailed and its message.</summary>
    public async Task CheckNowAsync()
    {
        CheckInProgress = true;
        ResultChanged?.Invoke(this, EventArgs.Empty);
        try
        {
            var client = httpClientFactory.CreateClient();
            client.Timeout = TimeSpan.FromSeconds(15);
            client.DefaultRequestHeaders.UserAgent.ParseAdd("DnsmasqWebUI/" + CurrentVersion);
            var release = await client.GetFromJsonAsync<LatestRelease>(
                options.Value.UpdateCheckUrl ?? throw new InvalidOperationException("No UpdateCheckUrl is set."))
                ?? throw new InvalidOperationException("The release document is empty.");
            var tag = release.TagName?.Trim() ?? throw new InvalidOperationException("The release document has no tag_name.");
            NewerVersionAvailable = IsNewer(tag.TrimStart('v', 'V'), CurrentVersion);
            NewerVersionTag = tag;
            NewerVersionUrl = release.HtmlUrl;
            LastCheckFailed = false;
            LastCheckErrorMessage = null;
            LastCheckTime = DateTime.UtcNow;
        }
        catch (Exception e)
        {
            LastCheckFailed = true;
            LastCheckErrorMessage = e.Message;
        }
        finally
        {
            CheckInProgress = false;
            ResultChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Compares dotted versions; a pre-release suffix ("-beta") is ignored.</summary>
    private static bool IsNewer(string candidate, string current) =>
        Version.TryParse(candidate.Split('-')[0], out var c) && Version.TryParse(current.Split('-')[0], out var v)
            ? c > v
            : !string.Equals(candidate, current, StringComparison.OrdinalIgnoreCase);

    private sealed record LatestRelease(
        [property: JsonPropertyName("tag_name")] string? TagName,
        [property: JsonPropertyName("html_url")] string? HtmlUrl);
}
