/*
 * Renders one examination section as a titled paper holding a responsive grid with one
 * DynamicFieldRenderer per field. Each field reads its string from the Values dictionary by field
 * name and, on change, writes back into that dictionary and raises ValuesChanged with it, so the
 * parent sees every field of the section through one callback.
 */
using ValmeRex.Services.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Examination;

public class DynamicSectionRenderer : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudPaper>(0);
        __builder.AddComponentParameter(1, "Class", "pa-4");
        __builder.AddComponentParameter(2, "Elevation", 2);
        __builder.AddAttribute(3, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<MudText>(4);
            __builder2.AddComponentParameter(5, "Typo", Typo.subtitle1);
            __builder2.AddComponentParameter(6, "Class", "mb-3");
            __builder2.AddAttribute(7, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.AddContent(8, L.TemplateText(Section.Name));
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(9, "\n    ");
            __builder2.OpenComponent<MudGrid>(10);
            __builder2.AddAttribute(11, "ChildContent", (RenderFragment)(__builder3 =>
            {
                foreach (var field in Section.Fields)
                {
                    // Width on sm and larger screens in 12-column grid units, using integer
                    // division. With Columns=3 each field gets 4; a ColSpan of 2 there gives
                    // min(12, 4*2)=8; with Columns=2 a ColSpan of 3 gives 18, capped to 12. With
                    // Columns=5 the division truncates to 2.
                    var colSpan = field.ColSpan > 1 ? Math.Min(12, 12 / Section.Columns * field.ColSpan) : 12 / Section.Columns;
                    __builder3.OpenComponent<MudItem>(12);
                    // Fields always take the full width on extra-small screens.
                    __builder3.AddComponentParameter(13, "xs", 12);
                    __builder3.AddComponentParameter(14, "sm", colSpan);
                    __builder3.AddAttribute(15, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenComponent<DynamicFieldRenderer>(16);
                        __builder4.AddComponentParameter(17, "Field", field);
                        __builder4.AddComponentParameter(18, "Value", GetValue(field.Name));
                        // foreach gives each iteration its own field variable, so each callback
                        // writes to its own field name.
                        __builder4.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<string?>(this, v => SetValue(field.Name, v)));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                }
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    [Parameter, EditorRequired]
    public ExaminationSection Section { get; set; } = new ExaminationSection();

    [Parameter]
    public Dictionary<string, string?> Values { get; set; } = [];

    [Parameter] public EventCallback<Dictionary<string, string?>> ValuesChanged { get; set; }

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    /// <summary>
    /// A field with no entry in Values renders empty.
    /// </summary>
    private string? GetValue(string fieldName) =>
        Values.TryGetValue(fieldName, out var val) ? val : null;

    /// <summary>
    /// Writes into the dictionary instance held in Values, which is the one the parent passed in,
    /// then raises ValuesChanged with that same instance. A new field name adds a key, and a null
    /// value is stored rather than removing the key.
    /// </summary>
    private async Task SetValue(string fieldName, string? value)
    {
        Values[fieldName] = value;
        await ValuesChanged.InvokeAsync(Values);
    }
}
