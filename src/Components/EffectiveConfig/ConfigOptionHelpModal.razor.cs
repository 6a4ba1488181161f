/*
 * Shows a popover of help HTML for one config option, fetched over HTTP by key and placed just
 * below an anchor element. Parameter changes drive loading: while visible with a key, it fetches
 * the help once per key and keeps the popover hidden until it has been positioned. After the first
 * render a JS module is imported. While the popover is visible, a scroll listener calls back into
 * OnScrollClose, which repositions the popover and closes it unless the pointer is over it.
 * Disposal removes the listener and releases the object reference and the module.
 */
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using DnsmasqWebUI.Extensions.Interop;

namespace DnsmasqWebUI.Components.EffectiveConfig;

public partial class ConfigOptionHelpModal : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private System.Net.Http.IHttpClientFactory HttpFactory { get; set; } = default!;

    [Parameter] public string? HelpKey { get; set; }
    [Parameter] public string? Title { get; set; } = "Option help";
    [Parameter] public string? AnchorId { get; set; }
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback OnMouseEnterModal { get; set; }
    [Parameter] public EventCallback OnMouseLeaveModal { get; set; }

    string? _helpHtml;
    string? _error;
    bool _loading;
    string? _lastKey;
    string _positionStyle = "";
    /// <summary>
    /// The first eight hex characters of a new Guid give each instance a distinct element id on the
    /// page.
    /// </summary>
    readonly string _popoverId = "config-option-help-popover-" + Guid.NewGuid().ToString("N")[..8];

    DotNetObjectReference<ConfigOptionHelpModal>? _dotNetRef;
    bool _scrollListenerAdded;
    bool _mouseOverModal;
    IJSObjectReference? _jsModule;
    bool _moduleLoaded;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The module can only be imported after the first render; until it loads, positioning
            // shows the popover where it is laid out and no scroll listener is added.
            _jsModule = await JSRuntime.InvokeAsyncSafe<IJSObjectReference>("import", default, "./js/config-option-help.js");
            _moduleLoaded = _jsModule is not null;
        }
        // The flag makes sure the listener is added only once per visible period. The else branch
        // removes it and disposes the .NET reference when the popover hides, so scroll callbacks
        // stop.
        if (Visible && !_scrollListenerAdded && _moduleLoaded && _jsModule is not null)
        {
            _scrollListenerAdded = true;
            _dotNetRef = DotNetObjectReference.Create(this);
            await _jsModule.InvokeVoidAsyncSafe("addScrollCloseListener", _dotNetRef, AnchorId);
        }
        else if (!Visible && _scrollListenerAdded && _jsModule is not null)
        {
            _scrollListenerAdded = false;
            await _jsModule.InvokeVoidAsyncSafe("removeScrollCloseListener");
            _dotNetRef?.Dispose();
            _dotNetRef = null;
        }
    }

    [JSInvokable]
    public async Task OnScrollClose()
    {
        await PositionUnderAnchorAsync();
        StateHasChanged();
        // Scrolling while the pointer is over the popover only repositions it, so the popover
        // stays open while the user is reading it.
        if (!_mouseOverModal)
            await OnClose.InvokeAsync();
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_scrollListenerAdded && _jsModule is not null)
            {
                _scrollListenerAdded = false;
                await _jsModule.InvokeVoidAsyncSafe("removeScrollCloseListener");
            }
        }
        finally
        {
            // This runs even if removing the listener throws, so the reference and the module are
            // released either way.
            _dotNetRef?.Dispose();
            _dotNetRef = null;
            await _jsModule.DisposeAsyncSafe();
            _jsModule = null;
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        if (!Visible || string.IsNullOrEmpty(HelpKey))
        {
            _helpHtml = null;
            _error = null;
            _loading = false;
            _positionStyle = "";
            _mouseOverModal = false;
            return;
        }

        // A repeat of the same key with content already loaded skips the fetch and only
        // repositions. After an error _helpHtml stays null, so the same key is fetched again.
        if (HelpKey == _lastKey && _helpHtml is not null)
        {
            await PositionUnderAnchorAsync();
            return;
        }

        _lastKey = HelpKey;
        _loading = true;
        _error = null;
        _helpHtml = null;
        // The popover stays hidden until the finally block positions it, so it does not appear
        // briefly at its laid-out spot.
        _positionStyle = "visibility: hidden;";
        StateHasChanged();

        try
        {
            var client = HttpFactory.CreateClient("DnsmasqWebUI.Api");
            // HelpKey goes straight into the relative path, so key "dhcp-range" requests
            // option-help/dhcp-range.html through the named client.
            var response = await client.GetAsync($"option-help/{HelpKey}.html");
            if (response.IsSuccessStatusCode)
                _helpHtml = await response.Content.ReadAsStringAsync();
            else
                _error = "Help not available for this option.";
        }
        catch
        {
            _error = "Could not load help.";
        }
        finally
        {
            _loading = false;
            // Positioning runs on success and on failure, so the popover becomes visible again in
            // both cases.
            await PositionUnderAnchorAsync();
            StateHasChanged();
        }
    }

    private async Task PositionUnderAnchorAsync()
    {
        // Without an anchor id or a loaded module, rect is null and the popover is made visible
        // without being moved.
        var rect = string.IsNullOrEmpty(AnchorId) || _jsModule is null ? null
            : await _jsModule.InvokeAsyncSafe<BoundingRect?>("getAnchorRect", AnchorId);
        if (rect is not null)
        {
            const int gap = 4;
            // For example, an anchor with bottom 120.5 and left 30 gives top 124.5px and left
            // 30px. Invariant formatting keeps a dot as the decimal separator in any culture.
            var top = rect.Bottom + gap;
            var left = rect.Left;
            _positionStyle = FormattableString.Invariant($"position: fixed; top: {top}px; left: {left}px; visibility: visible;");
        }
        else
            _positionStyle = "visibility: visible;";
    }

    private async Task OnModalMouseEnter()
    {
        _mouseOverModal = true;
        await OnMouseEnterModal.InvokeAsync();
    }

    private async Task OnModalMouseLeave()
    {
        _mouseOverModal = false;
        await OnMouseLeaveModal.InvokeAsync();
    }

    /// <summary>
    /// The JSON names map the lowercase keys of the rect that getAnchorRect returns. Only Bottom
    /// and Left are used for placement.
    /// </summary>
    private sealed record BoundingRect(
        [property: JsonPropertyName("top")] double Top,
        [property: JsonPropertyName("left")] double Left,
        [property: JsonPropertyName("bottom")] double Bottom,
        [property: JsonPropertyName("width")] double Width,
        [property: JsonPropertyName("height")] double Height);
}
