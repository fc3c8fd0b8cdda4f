/*
 * Renders an imaging page where the user picks a patient, then shows that patient's alert banner
 * and imaging view. The patient comes either from the route guid, loaded in OnParametersSetAsync,
 * or from the autocomplete's ValueChanged callback. Both write the single _patient field that
 * BuildRenderTree reads. The header adds a sensor-import link only when the injected importer
 * reports support. Patient searches reach the service only for non-blank text.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.Remoting;
using ValmeRex.Shared.UI.Components.Imaging;
using ValmeRex.Shared.UI.Components.Patient;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Shared.UI.Components.Primitives;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Clinical;

/// <summary>
/// Standalone route for a patient's clinical photo collections.
/// </summary>
[Authorize]
[Route("/imaging/{PatientIdParam:guid}")]
[Route("/clinical-photos")]
[Authorize]
[HybridPageAccess(RemoteAccess.Clinical)]
public class ClinicalPhotos : ComponentBase
{
    /// <summary>
    /// SVG path markup handed to MudBlazor as StartIcon and AdornmentIcon, which it renders as
    /// inline SVG content.
    /// </summary>
    private const string FolderIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 6h-8l-2-2H4c-1.1 0-1.99.9-1.99 2L2 18c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V8c0-1.1-.9-2-2-2zm0 12H4V8h16v10z\"/>";
    private const string PersonIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm0 2c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";

    /// <summary>
    /// Set only by the /imaging/{guid} route; on /clinical-photos it stays null, so nothing below
    /// the picker shows until a patient is chosen.
    /// </summary>
    [Parameter] public Guid? PatientIdParam { get; set; }

    [Inject] IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] IPatientService PatientService { get; set; } = default!;
    [Inject] ISensorFolderImporter SensorImporter { get; set; } = default!;

    /// <summary>
    /// The patient currently displayed; null hides the alert banner and the imaging view.
    /// </summary>
    private PatientDto? _patient;

    /// <summary>
    /// Sequence numbers are fixed literals per code site, not counters, so Blazor's diff can match
    /// frames across renders; each must stay unique and unchanged.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["Imaging"].Value);
            title.AddContent(3, " - ValmeRex");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\n");

        builder.OpenComponent<PageHeader>(5);
        builder.AddComponentParameter(6, "Title", L["Imaging"].Value);
        builder.AddComponentParameter(7, "Subtitle", L["ImagingSubtitle"].Value);
        builder.AddComponentParameter(8, "Eyebrow", L["Clinical"].Value);
        builder.AddAttribute(9, "Actions", (RenderFragment)(actions =>
        {
            // When false, the Actions fragment emits nothing and the header has no button.
            if (SensorImporter.IsSupported)
            {
                actions.OpenComponent<MudButton>(10);
                actions.AddComponentParameter(11, "Href", "sensor-import");
                actions.AddComponentParameter(12, "Variant", Variant.Outlined);
                actions.AddComponentParameter(13, "StartIcon", FolderIcon);
                actions.AddAttribute(14, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(15, L["SensorImport"].Value);
                    // With 3 unmatched items the label is followed by " (3)"; with 0 nothing is
                    // appended. The count is read at render time.
                    content.AddContent(16, SensorImporter.Unmatched.Count > 0 ? $" ({SensorImporter.Unmatched.Count})" : "");
                }));
                actions.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(17, "\n\n");

        builder.OpenComponent<MudPaper>(18);
        builder.AddComponentParameter(19, "Class", "pa-3 mb-3");
        builder.AddComponentParameter(20, "Outlined", true);
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudAutocomplete<PatientDto>>(22);
            paper.AddComponentParameter(23, "Label", L["SelectPatient"].Value);
            paper.AddComponentParameter(24, "Value", _patient);
            paper.AddComponentParameter(25, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
            // Displays entries as "Code - Name", and an empty string for null after the field is
            // cleared.
            paper.AddComponentParameter(26, "ToStringFunc", new Func<PatientDto, string>(p => p is null ? "" : p.Code + " - " + p.Name));
            paper.AddComponentParameter(27, "Dense", true);
            paper.AddComponentParameter(28, "Variant", Variant.Outlined);
            paper.AddComponentParameter(29, "AdornmentIcon", PersonIcon);
            paper.AddComponentParameter(30, "Adornment", Adornment.Start);
            // Emptying the text resets the value to null, which OnPatientSelected stores, hiding
            // the patient panels.
            paper.AddComponentParameter(31, "ResetValueOnEmptyText", true);
            // Value is passed one way, so this callback is what carries a pick into _patient.
            paper.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, OnPatientSelected));
            paper.CloseComponent();
        }));
        builder.CloseComponent();

        if (_patient is not null)
        {
            builder.OpenComponent<PatientAlertBanner>(33);
            builder.AddComponentParameter(34, "PatientId", _patient.Id);
            builder.CloseComponent();
            builder.AddMarkupContent(35, "\n    ");
            builder.OpenComponent<PatientImaging>(36);
            builder.AddComponentParameter(37, "PatientId", _patient.Id);
            builder.CloseComponent();
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // Fetches only when the route id differs from the shown patient, so repeated parameter
        // sets with the same id do not reload.
        if (PatientIdParam is { } id && (_patient is null || _patient.Id != id))
        {
            var result = await PatientService.GetPatientByIdAsync(id);
            // On an invalid or empty result, _patient keeps its previous value.
            if (result.Valid && result.Response is not null)
                _patient = result.Response;
        }
    }

    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken ct)
    {
        // Blank or whitespace input returns no results without calling the service.
        if (string.IsNullOrWhiteSpace(value)) return Array.Empty<PatientDto>();
        var result = await PatientService.SearchPatientsAsync(value, ct);
        // Invalid results and null responses both become an empty sequence, so the autocomplete
        // never receives null.
        return result.Valid ? result.Response ?? Array.Empty<PatientDto>() : Array.Empty<PatientDto>();
    }

    private void OnPatientSelected(PatientDto patient)
    {
        // May receive null when the text is cleared; the next render then drops the banner and
        // imaging view.
        _patient = patient;
    }
}
