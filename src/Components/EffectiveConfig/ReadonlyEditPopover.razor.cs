/*
 * Shows a floating panel that explains how to change a read-only config value: a hint naming the
 * file to edit, a copyable command that removes the line, and a copyable override line.
 * OnParametersSet builds the two command strings. BuildRenderTree renders nothing unless Visible
 * is set and Source is not null. A JavaScript module, loaded on the first render, supplies the
 * anchor's bounding rectangle so the panel can be placed just below it. The same module provides a
 * scroll listener that calls back into OnScrollClose. The listener and the .NET object reference
 * exist only while the panel is visible and are released on hiding or disposal.
 */
using System.Globalization;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using DnsmasqWebUI.Extensions.Interop;
using DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Readonly;
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Components.EffectiveConfig;

public class ReadonlyEditPopover : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Used before the anchor has been measured. The panel is laid out at the top-left but not
    /// shown, so it never flashes at the wrong place.
    /// </summary>
    private const string HiddenPositionStyle = "position: fixed; z-index: 1060; left: 0; top: 0; visibility: hidden;";
    private const string VisiblePositionStyleFormat = "position: fixed; top: {0}px; left: {1}px; visibility: visible;";

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    private string _positionStyle = "";
    /// <summary>
    /// A random eight-hex-digit suffix keeps the element id distinct when several popovers exist at
    /// once.
    /// </summary>
    private readonly string _popoverId = "ec-readonly-popover-" + Guid.NewGuid().ToString("N")[..8];
    private DotNetObjectReference<ReadonlyEditPopover>? _dotNetRef;
    /// <summary>
    /// True between registering and removing the JavaScript scroll listener. It prevents the
    /// listener from being added twice or removed when it was never added.
    /// </summary>
    private bool _scrollListenerAdded;
    /// <summary>
    /// Set by the pointer events on the panel. OnScrollClose keeps the panel open while it is true.
    /// </summary>
    private bool _mouseOverPopover;
    private IJSObjectReference? _jsModule;
    /// <summary>
    /// Stays false when the import on the first render produced no module, and that turns off the
    /// listener and all positioning.
    /// </summary>
    private bool _moduleLoaded;

    [Parameter]
    public bool Visible { get; set; }

    [Parameter]
    public string? AnchorId { get; set; }

    [Parameter]
    public ConfigValueSource? Source { get; set; }

    [Parameter]
    public string OptionName { get; set; } = "";

    [Parameter]
    public object? Value { get; set; }

    [Parameter]
    public string? ManagedFilePath { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public EventCallback OnMouseEnterPopover { get; set; }

    [Parameter]
    public EventCallback OnMouseLeavePopover { get; set; }

    private string _removeCommand = "";
    private string _overrideLine = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Visible || Source == null)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ec-readonly-popover");
        builder.AddAttribute(2, "id", _popoverId);
        builder.AddAttribute(3, "style", _positionStyle);
        builder.AddAttribute(4, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, OnPopoverMouseEnter));
        builder.AddAttribute(5, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, OnPopoverMouseLeave));
        builder.AddAttribute(6, "b-i2x4d3wgqh");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "ec-readonly-popover-content");
        builder.AddAttribute(9, "b-i2x4d3wgqh");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "ec-readonly-popover-header");
        builder.AddAttribute(12, "b-i2x4d3wgqh");
        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "ec-readonly-popover-title");
        builder.AddAttribute(15, "b-i2x4d3wgqh");
        builder.AddContent(16, "Read-only: ");
        builder.AddContent(17, OptionName);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(18, "\n            ");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "ec-readonly-popover-body small");
        builder.AddAttribute(21, "b-i2x4d3wgqh");
        builder.OpenElement(22, "p");
        builder.AddAttribute(23, "class", "text-muted mb-2");
        builder.AddAttribute(24, "b-i2x4d3wgqh");
        builder.AddContent(25, ReadonlyConfigCommandGenerator.GetEditFileHint(Source));
        builder.CloseElement();

        // Each command block is left out when OnParametersSet left its string empty, which is the
        // case for any source that is not read-only.
        if (!string.IsNullOrEmpty(_removeCommand))
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "mb-2");
            builder.AddAttribute(28, "b-i2x4d3wgqh");
            builder.OpenComponent<CopyableCodeLine>(29);
            builder.AddComponentParameter(30, "Text", _removeCommand);
            builder.AddComponentParameter(31, "CodeCssClass", "small");
            builder.AddComponentParameter(32, "CopyTitle", "Copy command");
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(_overrideLine))
        {
            builder.OpenElement(33, "p");
            builder.AddAttribute(34, "class", "text-muted mb-1");
            builder.AddAttribute(35, "b-i2x4d3wgqh");
            builder.AddContent(36, ReadonlyConfigCommandGenerator.GetOverrideHint(OptionName, Value, ManagedFilePath));
            builder.CloseElement();
            builder.AddMarkupContent(37, "\n                    ");
            builder.OpenComponent<CopyableCodeLine>(38);
            builder.AddComponentParameter(39, "Text", _overrideLine);
            builder.AddComponentParameter(40, "CodeCssClass", "small");
            builder.AddComponentParameter(41, "CopyTitle", "Copy line");
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // The commands are rebuilt on every parameter pass so they follow changes to Source,
        // OptionName, Value or ManagedFilePath.
        if (Source is { IsReadOnly: true })
        {
            _removeCommand = ReadonlyConfigCommandGenerator.GetRemoveLineCommand(Source, OptionName);
            _overrideLine = ReadonlyConfigCommandGenerator.GetOverrideLine(OptionName, Value, ManagedFilePath);
        }
        else
        {
            _removeCommand = "";
            _overrideLine = "";
        }

        // Only an empty style is replaced, so a position already measured while visible survives
        // parameter updates.
        if (Visible && string.IsNullOrEmpty(_positionStyle))
            _positionStyle = HiddenPositionStyle;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _jsModule = await JSRuntime.InvokeAsyncSafe<IJSObjectReference>(
                "import",
                default,
                "./js/config-option-help.js");
            _moduleLoaded = _jsModule is not null;
        }

        if (Visible && !_scrollListenerAdded && _moduleLoaded && _jsModule is not null)
        {
            // Set before the await so that another render arriving during the interop call does
            // not register a second listener.
            _scrollListenerAdded = true;
            _dotNetRef = DotNetObjectReference.Create(this);
            await _jsModule.InvokeVoidAsyncSafe("addScrollCloseListener", _dotNetRef, AnchorId);
        }
        else if (!Visible && _scrollListenerAdded && _jsModule is not null)
        {
            _scrollListenerAdded = false;
            await _jsModule.InvokeVoidAsyncSafe("removeScrollCloseListener");
            // The reference is released together with the listener; the next showing creates a new
            // one.
            _dotNetRef?.Dispose();
            _dotNetRef = null;
        }

        // Clearing the style lets OnParametersSet start the next showing from the hidden style
        // instead of the last position.
        if (!Visible)
            _positionStyle = "";

        // The position is measured on every render while visible, and StateHasChanged then applies
        // it when it moved. This causes one extra render, which is how the popover follows the anchor.
        if (Visible && _moduleLoaded && _jsModule is not null)
        {
            var previousStyle = _positionStyle;
            await PositionUnderAnchorAsync();
            // Re-rendering only on a change ends the loop: the extra render measures the same
            // rectangle, produces the same style and stops there.
            if (_positionStyle != previousStyle)
                StateHasChanged();
        }
    }

    [JSInvokable]
    public async Task OnScrollClose()
    {
        await PositionUnderAnchorAsync();
        StateHasChanged();
        if (!_mouseOverPopover)
            await OnClose.InvokeAsync();
    }

    public async ValueTask DisposeAsync()
    {
        // The finally block releases the object reference and the module even if removing the
        // listener throws.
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
            _dotNetRef?.Dispose();
            _dotNetRef = null;
            if (_jsModule is not null)
            {
                await _jsModule.DisposeAsyncSafe();
                _jsModule = null;
            }
        }
    }

    private async Task PositionUnderAnchorAsync()
    {
        // Without an anchor id or a module, the current style is kept unchanged.
        if (string.IsNullOrEmpty(AnchorId) || _jsModule is null) return;

        var r = await _jsModule.InvokeAsyncSafe<BoundingRect>("getAnchorRect", AnchorId);
        if (r is not null)
        {
            var result = r;
            const double gap = 4;
            var top = result.Bottom + gap;
            var left = result.Left;
            // The panel sits 4 pixels below the anchor's bottom edge and lines up with its left
            // edge. For example, a rectangle with bottom 120.5 and left 40 gives top 124.5px and
            // left 40px. Invariant culture keeps the decimal point whatever the user's locale.
            _positionStyle = string.Format(CultureInfo.InvariantCulture, VisiblePositionStyleFormat, top, left);
        }
        else
            _positionStyle = HiddenPositionStyle;
    }

    private async Task OnPopoverMouseEnter()
    {
        _mouseOverPopover = true;
        await OnMouseEnterPopover.InvokeAsync();
    }

    private async Task OnPopoverMouseLeave()
    {
        _mouseOverPopover = false;
        await OnMouseLeavePopover.InvokeAsync();
    }

    /// <summary>
    /// The property names map the lowercase keys of the object that getAnchorRect returns.
    /// </summary>
    private sealed record BoundingRect(
        [property: JsonPropertyName("top")] double Top,
        [property: JsonPropertyName("left")] double Left,
        [property: JsonPropertyName("bottom")] double Bottom,
        [property: JsonPropertyName("width")] double Width,
        [property: JsonPropertyName("height")] double Height);
}
