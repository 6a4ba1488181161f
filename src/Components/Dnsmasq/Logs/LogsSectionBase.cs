using DnsmasqWebUI.Extensions.Interop;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace DnsmasqWebUI.Components.Dnsmasq.Logs;

/// <summary>
/// A log panel that reads its last <see cref="LogsMaxLines"/> lines every
/// <see cref="RefreshIntervalSeconds"/> and hands them to js/logs-view.js, which fills the frozen
/// <see cref="LogsPreView"/> and scrolls it when <see cref="LogsAutoScroll"/> is on.
/// </summary>
public abstract class LogsSectionBase : ComponentBase, IAsyncDisposable
{
    private readonly CancellationTokenSource _cts = new();
    private IJSObjectReference? _module;

    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

    [Parameter] public int RefreshIntervalSeconds { get; set; } = 5;
    [Parameter] public int LogsMaxLines { get; set; } = 200;
    [Parameter] public bool LogsAutoScroll { get; set; } = true;
    [Parameter] public EventCallback OnOpenSettings { get; set; }

    /// <summary>The id of the log block that the script fills.</summary>
    protected string PreId { get; } = "logs-" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>The text to show: the last lines, or why there are none.</summary>
    protected abstract Task<string> ReadTextAsync(CancellationToken ct);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
            return;
        _module = await JSRuntime.InvokeAsyncSafe<IJSObjectReference>("import", _cts.Token, "./js/logs-view.js");
        _ = PollAsync(_cts.Token);
    }

    private async Task PollAsync(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                string text;
                try
                {
                    text = await ReadTextAsync(ct);
                }
                catch (Exception e) when (e is not OperationCanceledException)
                {
                    text = "Could not read the logs: " + e.Message;
                }
                await InvokeAsync(async () =>
                {
                    if (_module is not null)
                        await _module.InvokeVoidAsyncSafe("setLogText", PreId, text, LogsAutoScroll);
                });
                await Task.Delay(TimeSpan.FromSeconds(Math.Max(1, RefreshIntervalSeconds)), ct);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    public async ValueTask DisposeAsync()
    {
        _cts.Cancel();
        await _module.DisposeAsyncSafe();
        _cts.Dispose();
    }
}
