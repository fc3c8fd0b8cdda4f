/*
 * Renders an imaging order as an optional bold study name followed by a small info-coloured chip
 * holding the localized modality name. Both come from the single Order parameter and are rebuilt
 * on every render.
 */
using ValmeRex.Services.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

using MudBlazor;

namespace ValmeRex.Shared.UI.Components.PatientRecord;

/// <summary>
/// The imaging order an image belongs to: the specific study name first,
/// when there is one, then the modality as a chip.
/// </summary>
public class ImagingStudyLabel : ComponentBase
{
    /// <summary>
    /// Read on every render without a null check, so a value must be supplied.
    /// </summary>
    [Parameter, EditorRequired] public ImagingOrderDto Order { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null or empty study name skips the text entirely, leaving only the chip.
        if (!string.IsNullOrEmpty(Order.StudyName))
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.body2);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(text =>
            {
                text.OpenElement(3, "strong");
                text.AddContent(4, Order.StudyName);
                text.CloseElement();
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudChip<string>>(5);
        builder.AddComponentParameter(6, "Size", (Size?)Size.Small);
        builder.AddComponentParameter(7, "Color", (Color?)Color.Info);
        // ModalityName is used as the localizer key, not shown as-is.
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(chip => chip.AddContent(9, L[Order.ModalityName].Value)));
        builder.CloseComponent();
    }
}
