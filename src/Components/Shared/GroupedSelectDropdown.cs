/*
 * Renders a generic dropdown made of a trigger button and, while open, a listbox panel built from
 * the Builder's model. The private _open flag is the component's only own state. The trigger and
 * the Escape key toggle it, a backdrop click or a selection clears it, and a parent holding a
 * component reference can clear it with CloseMenu. Selecting an option closes the menu and reports
 * the value through ValueChanged. The selection is not stored here, so the highlighted option and
 * the trigger text change only when the parent passes the new Value back in. The trigger shows a
 * rich summary when the Builder also implements IGroupedSelectTriggerSummary, and plain summary
 * text otherwise. Optional templates replace the default markup for group headers, options and the
 * "all" option.
 */
using DnsmasqWebUI.Models.Ui;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DnsmasqWebUI.Components.Shared;

/// <summary>
/// Reusable grouped select dropdown bound to section and option models.
/// </summary>
public class GroupedSelectDropdown<TValue> : ComponentBase
{
    private bool _open;

    [Parameter, EditorRequired] public IGroupedSelectBuilder<TValue> Builder { get; set; } = default!;
    [Parameter] public TValue Value { get; set; } = default!;
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public RenderFragment<GroupedSelectSection<TValue>>? GroupHeaderTemplate { get; set; }
    [Parameter] public RenderFragment<GroupedSelectOptionSelectContext<TValue>>? OptionTemplate { get; set; }
    [Parameter] public RenderFragment<GroupedSelectAllOptionContext<TValue>>? AllOptionTemplate { get; set; }
    [Parameter] public string TriggerId { get; set; } = "grouped-select-trigger";
    [Parameter] public string MenuId { get; set; } = "grouped-select-menu";
    /// <summary>Extra CSS classes on the trigger.</summary>
    [Parameter] public string TriggerClass { get; set; } = "";

    /// <summary>
    /// Closes the open menu without selecting. Returns true when the menu was open and closed.
    /// </summary>
    public bool CloseMenu()
    {
        if (!_open)
            return false;

        _open = false;
        StateHasChanged();
        return true;
    }

    /// <summary>
    /// Toggle and Close run as EventCallbacks, which re-render this component afterwards, so they
    /// only flip the flag.
    /// </summary>
    private void Toggle() => _open = !_open;

    private void Close() => _open = false;

    private async Task Select(TValue value)
    {
        // The menu is closed before the callback runs. If ValueChanged has no delegate, the menu
        // still closes but the displayed Value stays the old one.
        _open = false;
        await ValueChanged.InvokeAsync(value);
    }

    /// <summary>
    /// Uses default equality, so reference types without an Equals override match only the same
    /// instance.
    /// </summary>
    private bool IsSelected(TValue candidate) =>
        EqualityComparer<TValue>.Default.Equals(Value, candidate);

    /// <summary>
    /// Attached to the wrapper div, so it receives keys that bubble up from the trigger and the
    /// option buttons. Only Escape acts, and only while the menu is open.
    /// </summary>
    private Task OnKeyDown(KeyboardEventArgs e)
    {
        if (!_open)
            return Task.CompletedTask;

        if (e.Key == "Escape")
        {
            _open = false;
            StateHasChanged();
        }

        return Task.CompletedTask;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // When closed, the null modifier concatenates as an empty string and leaves just the base
        // class.
        builder.AddAttribute(1, "class", "grouped-select " + (_open ? "grouped-select--open" : null));
        builder.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));

        // The backdrop exists only while open and catches clicks outside the trigger and panel to
        // close the menu.
        if (_open)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "grouped-select__backdrop");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddAttribute(6, "aria-hidden", "true");
            builder.CloseElement();
        }

        // The summary is null when the Builder lacks the summary interface, and also when
        // GetTriggerSummary returns null.
        var summary = (Builder as IGroupedSelectTriggerSummary<TValue>)?.GetTriggerSummary(Value);
        // The full accessible text is preferred for the title and aria-label, falling back to the
        // plain summary text.
        var summaryText = summary?.AccessibleFullText ?? Builder.GetSummaryText(Value);
        // For example, a SingleSource summary adds grouped-select__trigger--filtered to the
        // trigger's classes, and other kinds or no summary add nothing.
        string? triggerModifier = summary?.Kind switch
        {
            GroupedSelectTriggerSummaryKind.SingleSource => "grouped-select__trigger--filtered",
            GroupedSelectTriggerSummaryKind.UnknownSource => "grouped-select__trigger--unknown",
            _ => null
        };

        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "type", "button");
        builder.AddAttribute(9, "id", TriggerId);
        builder.AddAttribute(10, "class", "grouped-select__trigger " + TriggerClass + " " + triggerModifier);
        // The title is TriggerTitle, then an em dash, then the summary text.
        builder.AddAttribute(11, "title", Builder.TriggerTitle + " — " + summaryText);
        builder.AddAttribute(12, "aria-label", Builder.TriggerAriaLabel + ". Current: " + summaryText);
        builder.AddAttribute(13, "aria-haspopup", "listbox");
        builder.AddAttribute(14, "aria-expanded", _open ? "true" : "false");
        builder.AddAttribute(15, "aria-controls", MenuId);
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
        // Stopping propagation keeps trigger clicks from reaching handlers on elements that
        // enclose the dropdown.
        builder.AddEventStopPropagationAttribute(17, "onclick", true);

        // The rich layout is an optional category prefix with a dot separator, then the primary
        // label, then optional secondary meta. The meta spans are aria-hidden because aria-label
        // already carries the full summary.
        if (summary is not null)
        {
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "grouped-select__trigger-label grouped-select__trigger-label--rich");

            if (!string.IsNullOrEmpty(summary.CategoryPrefix))
            {
                builder.OpenElement(20, "span");
                builder.AddAttribute(21, "class", "grouped-select__trigger-prefix");
                builder.AddContent(22, summary.CategoryPrefix);
                builder.CloseElement();
                builder.AddMarkupContent(23, "<span class=\"grouped-select__trigger-sep\" aria-hidden=\"true\">·</span>");
            }

            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "grouped-select__trigger-primary text-truncate");
            builder.AddContent(26, summary.PrimaryLabel);
            builder.CloseElement();

            if (!string.IsNullOrEmpty(summary.SecondaryMeta))
            {
                // SingleSource meta appears as a count badge. Any other kind shows it as trailing
                // text after a "· " separator.
                if (summary.Kind == GroupedSelectTriggerSummaryKind.SingleSource)
                {
                    builder.OpenElement(27, "span");
                    builder.AddAttribute(28, "class", "grouped-select__trigger-count");
                    builder.AddAttribute(29, "aria-hidden", "true");
                    builder.AddContent(30, summary.SecondaryMeta);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(31, "span");
                    builder.AddAttribute(32, "class", "grouped-select__trigger-meta");
                    builder.AddAttribute(33, "aria-hidden", "true");
                    builder.AddMarkupContent(34, "· ");
                    builder.AddContent(35, summary.SecondaryMeta);
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "class", "grouped-select__trigger-label text-truncate");
            // This branch runs only when summary is null, so this text matches summaryText.
            builder.AddContent(38, Builder.GetSummaryText(Value));
            builder.CloseElement();
        }

        builder.AddMarkupContent(39, "<i class=\"bi bi-chevron-down grouped-select__chevron flex-shrink-0\" aria-hidden=\"true\"></i>");
        builder.CloseElement();

        if (_open)
        {
            // Build is called on every render while the menu is open and never while it is closed,
            // so the listed options reflect the Builder's current data each time the panel draws.
            var model = Builder.Build();

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "id", MenuId);
            builder.AddAttribute(42, "class", "grouped-select__panel shadow");
            builder.AddAttribute(43, "role", "listbox");
            builder.AddAttribute(44, "aria-label", Builder.MenuAriaLabel);
            // Clicks inside the panel do not bubble past it, matching the trigger's behaviour.
            builder.AddEventStopPropagationAttribute(45, "onclick", true);

            var allOption = model.AllOption;
            if (allOption is not null)
            {
                // The "all" option counts as selected when Value equals its value, using the same
                // equality as the other options.
                var allSelected = IsSelected(allOption.Value);
                if (AllOptionTemplate != null)
                {
                    // A template receives the option, its selected flag and a callback that both
                    // closes the menu and reports the value.
                    var context = new GroupedSelectAllOptionContext<TValue>(allOption, allSelected,
                        EventCallback.Factory.Create(this, () => Select(allOption.Value)));
                    builder.AddContent(46, AllOptionTemplate(context));
                }
                else
                {
                    builder.OpenElement(47, "button");
                    builder.AddAttribute(48, "type", "button");
                    builder.AddAttribute(49, "class", "grouped-select__option grouped-select__option--all " + (allSelected ? "grouped-select__option--active" : null));
                    builder.AddAttribute(50, "role", "option");
                    builder.AddAttribute(51, "aria-selected", allSelected ? "true" : "false");
                    builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select(allOption.Value)));

                    builder.OpenElement(53, "span");
                    builder.AddAttribute(54, "class", "grouped-select__option-main");
                    builder.AddContent(55, allOption.Label);
                    builder.CloseElement();

                    if (allOption.Count.HasValue)
                    {
                        builder.OpenElement(56, "span");
                        builder.AddAttribute(57, "class", "grouped-select__count");
                        builder.AddContent(58, allOption.Count.Value);
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }
            }

            // Sections are sorted by Order, and OrderBy is stable, so sections with equal Order
            // keep the Builder's sequence. A null Kind produces the --other class suffix.
            foreach (var section in model.Sections.OrderBy(s => s.Order))
            {
                builder.OpenElement(59, "div");
                builder.AddAttribute(60, "class", "grouped-select__group grouped-select__group--" + (section.Kind ?? "other"));

                if (GroupHeaderTemplate != null)
                {
                    builder.AddContent(61, GroupHeaderTemplate(section));
                }
                else
                {
                    builder.OpenElement(62, "div");
                    builder.AddAttribute(63, "class", "grouped-select__group-header");
                    builder.AddAttribute(64, "role", "presentation");
                    builder.AddContent(65, section.Label);
                    builder.CloseElement();
                }

                foreach (var option in section.Options)
                {
                    builder.OpenElement(66, "div");
                    // Keying by option value keeps each option's DOM element tied to its value
                    // across re-renders. Blazor rejects duplicate keys among siblings, so values
                    // must be distinct within one section.
                    builder.SetKey(option.Value);

                    var selected = IsSelected(option.Value);
                    if (OptionTemplate != null)
                    {
                        var context = new GroupedSelectOptionSelectContext<TValue>(option, selected,
                            EventCallback.Factory.Create(this, () => Select(option.Value)));
                        builder.AddContent(67, OptionTemplate(context));
                    }
                    else
                    {
                        // The tooltip falls back to the label when the option has no Title.
                        var title = option.Title ?? option.Label;

                        builder.OpenElement(68, "button");
                        builder.AddAttribute(69, "type", "button");
                        builder.AddAttribute(70, "class", "grouped-select__option " + (selected ? "grouped-select__option--active" : null));
                        builder.AddAttribute(71, "role", "option");
                        builder.AddAttribute(72, "aria-selected", selected ? "true" : "false");
                        builder.AddAttribute(73, "title", title);
                        builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select(option.Value)));

                        builder.OpenElement(75, "span");
                        builder.AddAttribute(76, "class", "grouped-select__option-main");
                        builder.AddAttribute(77, "title", title);
                        builder.AddContent(78, option.Label);
                        builder.CloseElement();

                        // The count badge appears only when Count has a value, so a count of zero
                        // still shows.
                        if (option.Count.HasValue)
                        {
                            builder.OpenElement(79, "span");
                            builder.AddAttribute(80, "class", "grouped-select__count");
                            builder.AddContent(81, option.Count.Value);
                            builder.CloseElement();
                        }

                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
