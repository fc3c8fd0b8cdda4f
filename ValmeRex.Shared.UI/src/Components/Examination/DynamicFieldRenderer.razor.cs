/*
 * Renders one form input for a section field, picking a MudBlazor control from the field type
 * string and keeping every value as a string toward the parent. Text, text area and number fields
 * pass Value straight through, while date, switch and multi-select fields convert between that
 * string and their own value types. OnParametersSet parses Value into _dateValue before each
 * render, and the date and multi-select handlers encode changes back into a string before raising
 * ValueChanged, so a parent binds only Value and ValueChanged.
 */
using ValmeRex.Services.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Examination;

public class DynamicFieldRenderer : ComponentBase
{
    /// <summary>
    /// Parsed copy of Value for the date picker, refreshed in OnParametersSet and set directly by
    /// OnDateChanged; it stays null for every non-date field.
    /// </summary>
    private DateTime? _dateValue;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Matching is on exact, case-sensitive strings; any other value, null included, reaches
        // the default branch.
        switch (Field.FieldType)
        {
            case "Text":
                // Each branch uses its own range of sequence numbers, which Blazor uses to match
                // render frames between renders.
                __builder.OpenComponent<MudTextField<string>>(0);
                // Immediate makes the field raise ValueChanged on each input instead of only when
                // focus leaves it.
                __builder.AddComponentParameter(1, "Immediate", true);
                __builder.AddComponentParameter(2, "Value", Value);
                __builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, v => ValueChanged.InvokeAsync(v)));
                __builder.AddComponentParameter(4, "Label", L.TemplateText(Field.Label));
                __builder.AddComponentParameter(5, "Placeholder", Field.Placeholder);
                __builder.AddComponentParameter(6, "Required", Field.Required);
                __builder.AddComponentParameter(7, "Variant", Variant.Outlined);
                __builder.AddComponentParameter(8, "Margin", Margin.Dense);
                __builder.CloseComponent();
                break;

            case "TextArea":
                __builder.OpenComponent<MudTextField<string>>(9);
                __builder.AddComponentParameter(10, "Immediate", true);
                __builder.AddComponentParameter(11, "Value", Value);
                __builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, v => ValueChanged.InvokeAsync(v)));
                __builder.AddComponentParameter(13, "Label", L.TemplateText(Field.Label));
                __builder.AddComponentParameter(14, "Placeholder", Field.Placeholder);
                __builder.AddComponentParameter(15, "Required", Field.Required);
                // A text area shows 3 lines when the field defines no Lines value.
                __builder.AddComponentParameter(16, "Lines", Field.Lines ?? 3);
                __builder.AddComponentParameter(17, "Variant", Variant.Outlined);
                __builder.AddComponentParameter(18, "Margin", Margin.Dense);
                __builder.CloseComponent();
                break;

            case "Number":
                // Number fields still bind as string; InputType.Number only changes the browser
                // input, so Value holds the typed text unparsed.
                __builder.OpenComponent<MudTextField<string>>(19);
                __builder.AddComponentParameter(20, "Immediate", true);
                __builder.AddComponentParameter(21, "Value", Value);
                __builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, v => ValueChanged.InvokeAsync(v)));
                __builder.AddComponentParameter(23, "Label", L.TemplateText(Field.Label));
                __builder.AddComponentParameter(24, "Required", Field.Required);
                __builder.AddComponentParameter(25, "InputType", InputType.Number);
                // The unit shows after the box only when it is non-empty, e.g. a Unit of "mm" is
                // shown, while null or "" shows no adornment.
                __builder.AddComponentParameter(26, "Adornment", string.IsNullOrEmpty(Field.Unit) ? Adornment.None : Adornment.End);
                __builder.AddComponentParameter(27, "AdornmentText", Field.Unit);
                __builder.AddComponentParameter(28, "Variant", Variant.Outlined);
                __builder.AddComponentParameter(29, "Margin", Margin.Dense);
                __builder.CloseComponent();
                break;

            case "Date":
                __builder.OpenComponent<MudDatePicker>(30);
                // The picker binds to the parsed _dateValue rather than Value, because Value is a
                // string.
                __builder.AddComponentParameter(31, "Date", _dateValue);
                __builder.AddComponentParameter(32, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, OnDateChanged));
                __builder.AddComponentParameter(33, "Label", L.TemplateText(Field.Label));
                __builder.AddComponentParameter(34, "Required", Field.Required);
                __builder.AddComponentParameter(35, "Variant", Variant.Outlined);
                __builder.AddComponentParameter(36, "Margin", Margin.Dense);
                __builder.CloseComponent();
                break;

            case "Bool":
                __builder.OpenComponent<MudSwitch<bool>>(37);
                // The switch is on only when Value is exactly "true"; null, "false", "True" or any
                // other text shows it off. Changes go out as lowercase "true" or "false", which
                // read back the same way.
                __builder.AddComponentParameter(38, "Value", Value == "true");
                __builder.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => ValueChanged.InvokeAsync(v ? "true" : "false")));
                __builder.AddComponentParameter(40, "Label", L.TemplateText(Field.Label));
                __builder.AddComponentParameter(41, "Color", Color.Primary);
                __builder.CloseComponent();
                break;

            case "Select":
                __builder.OpenComponent<MudSelect<string>>(42);
                __builder.AddComponentParameter(43, "Value", Value);
                __builder.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<string>(this, v => ValueChanged.InvokeAsync(v)));
                __builder.AddComponentParameter(45, "Label", L.TemplateText(Field.Label));
                __builder.AddComponentParameter(46, "Required", Field.Required);
                // The option is displayed through L.TemplateText while the selected value stays
                // the raw option string, so Value stores the untranslated text.
                __builder.AddComponentParameter(47, "ToStringFunc", new Func<string, string>(option => L.TemplateText(option)));
                __builder.AddComponentParameter(48, "Variant", Variant.Outlined);
                __builder.AddComponentParameter(49, "Margin", Margin.Dense);
                __builder.AddAttribute(50, "ChildContent", (RenderFragment)(__builder2 =>
                {
                    // Null Options renders an empty list instead of throwing.
                    if (Field.Options != null)
                    {
                        foreach (var option in Field.Options)
                        {
                            __builder2.OpenComponent<MudSelectItem<string>>(51);
                            __builder2.AddComponentParameter(52, "Value", option);
                            __builder2.AddComponentParameter(53, "ChildContent", (RenderFragment)(__builder3 =>
                            {
                                __builder3.AddContent(54, L.TemplateText(option));
                            }));
                            __builder2.CloseComponent();
                        }
                    }
                }));
                __builder.CloseComponent();
                break;

            case "MultiSelect":
                __builder.OpenComponent<MudSelect<string>>(55);
                __builder.AddComponentParameter(56, "MultiSelection", true);
                // Multi-select values live in Value as one pipe-separated string, e.g. "A|B",
                // which GetMultiValues splits back into ["A","B"].
                __builder.AddComponentParameter(57, "SelectedValues", GetMultiValues());
                __builder.AddComponentParameter(58, "SelectedValuesChanged", EventCallback.Factory.Create<IReadOnlyCollection<string>>(this, OnMultiSelectionChanged));
                __builder.AddComponentParameter(59, "Label", L.TemplateText(Field.Label));
                __builder.AddComponentParameter(60, "Required", Field.Required);
                __builder.AddComponentParameter(61, "Variant", Variant.Outlined);
                __builder.AddComponentParameter(62, "Margin", Margin.Dense);
                // The closed box shows each selected option passed through L.TemplateText, joined
                // with ", ".
                __builder.AddComponentParameter(63, "MultiSelectionTextFunc", new Func<IReadOnlyList<string>, string>(l => string.Join(", ", l.Select(o => L.TemplateText(o)))));
                __builder.AddAttribute(64, "ChildContent", (RenderFragment)(__builder2 =>
                {
                    if (Field.Options != null)
                    {
                        foreach (var option in Field.Options)
                        {
                            __builder2.OpenComponent<MudSelectItem<string>>(65);
                            __builder2.AddComponentParameter(66, "Value", option);
                            __builder2.AddComponentParameter(67, "ChildContent", (RenderFragment)(__builder3 =>
                            {
                                __builder3.AddContent(68, L.TemplateText(option));
                            }));
                            __builder2.CloseComponent();
                        }
                    }
                }));
                __builder.CloseComponent();
                break;

            default:
                // Unknown field types fall back to a plain text field without Immediate, Required
                // or Placeholder, so it keeps MudTextField's default update timing.
                __builder.OpenComponent<MudTextField<string>>(69);
                __builder.AddComponentParameter(70, "Value", Value);
                __builder.AddComponentParameter(71, "ValueChanged", EventCallback.Factory.Create<string>(this, v => ValueChanged.InvokeAsync(v)));
                __builder.AddComponentParameter(72, "Label", L.TemplateText(Field.Label));
                __builder.AddComponentParameter(73, "Variant", Variant.Outlined);
                __builder.AddComponentParameter(74, "Margin", Margin.Dense);
                __builder.CloseComponent();
                break;
        }
    }

    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string?> ValueChanged { get; set; }

    /// <summary>
    /// Runs each time the parent passes parameters, before rendering, so _dateValue follows Value.
    /// TryParse uses the current culture; a null Value or text that fails to parse leaves the
    /// picker empty, while the yyyy-MM-dd text written by OnDateChanged parses back.
    /// </summary>
    protected override void OnParametersSet()
    {
        _dateValue = Field.FieldType == "Date" && DateTime.TryParse(Value, out var d) ? d : null;
    }

    /// <summary>
    /// Stores the date locally so the picker shows it at once, then sends it out as yyyy-MM-dd
    /// text, or null when the picker is cleared.
    /// </summary>
    private Task OnDateChanged(DateTime? date)
    {
        _dateValue = date;
        return ValueChanged.InvokeAsync(date?.ToString("yyyy-MM-dd"));
    }

    /// <summary>
    /// Defaults to an empty SectionField, so Field is not null unless a caller passes null
    /// explicitly.
    /// </summary>
    [Parameter, EditorRequired]
    public ValmeRex.Services.DTOs.SectionField Field { get; set; } = new ValmeRex.Services.DTOs.SectionField();

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    private IReadOnlyCollection<string> GetMultiValues()
    {
        // A null or empty Value means nothing is selected.
        if (string.IsNullOrEmpty(Value)) return Array.Empty<string>();
        // RemoveEmptyEntries drops blanks from doubled or trailing separators, e.g. "A||B|" gives
        // ["A","B"].
        return Value.Split('|', StringSplitOptions.RemoveEmptyEntries);
    }

    private Task OnMultiSelectionChanged(IReadOnlyCollection<string> values)
    {
        // An empty selection joins to "", which GetMultiValues reads back as no selection.
        var joined = string.Join("|", values);
        return ValueChanged.InvokeAsync(joined);
    }
}
