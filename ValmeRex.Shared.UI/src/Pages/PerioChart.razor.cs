/*
 * Renders a page where the user picks a patient, either by searching or from the route id, and
 * then sees that patient's alert banner and perio chart panel. The render tree is built by hand.
 * BuildRenderTree puts all page content inside ModuleGuard. RenderPageContent, RenderHeaderActions
 * and RenderPatientPicker are passed along as render fragments. All of them read the single
 * _selectedPatient field, which OnParametersSetAsync sets from the route and OnPatientSelected
 * sets from the autocomplete.
 */
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Patient;
using ValmeRex.Shared.UI.Components.PatientRecord;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.Remoting;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

[Authorize]
[HybridPageAccess(RemoteAccess.Clinical)]
[Route("/perio")]
[Route("/perio/{PatientIdParam:guid}")]
public class PerioChart : ComponentBase
{
    /// <summary>
    /// These are SVG inner markup strings, handed to the header button's StartIcon and the picker's
    /// AdornmentIcon.
    /// </summary>
    private const string DentalChartIcon = "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M10.5,13H8v-3h2.5V7.5h3V10H16v3h-2.5v2.5h-3V13z M12,2L4,5v6.09c0,5.05,3.41,9.76,8,10.91c4.59-1.15,8-5.86,8-10.91V5L12,2 z\"/>";
    private const string PatientIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm0 2c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IPatientService PatientService { get; set; } = null!;

    [Parameter] public Guid? PatientIdParam { get; set; }

    /// <summary>
    /// This field is the only state the fragments share. While it is null, the header button, alert
    /// banner and chart panel are not rendered.
    /// </summary>
    private PatientDto? _selectedPatient;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so the renderer can match frames between renders.
        // This page numbers them 0 to 40 across all fragments in source order.
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "Periodontal");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderPageContent);
        builder.CloseComponent();
    }

    private void RenderPageContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(3);
        // The browser title is the localized page name followed by a fixed suffix.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(5, L["PerioChart"].Value);
            title.AddContent(6, " - ValmeRex");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\n\n");

        builder.OpenComponent<PageHeader>(8);
        builder.AddComponentParameter(9, "Title", L["PerioChart"].Value);
        builder.AddComponentParameter(10, "Subtitle", L["PerioChartSubtitle"].Value);
        builder.AddComponentParameter(11, "Eyebrow", L["DentalChart"].Value);
        builder.AddAttribute(12, "Actions", (RenderFragment)RenderHeaderActions);
        builder.CloseComponent();
        builder.AddMarkupContent(19, "\n\n");

        builder.OpenComponent<MudPaper>(20);
        builder.AddComponentParameter(21, "Class", "pa-3 mb-3 no-print");
        builder.AddComponentParameter(22, "Outlined", true);
        builder.AddAttribute(23, "ChildContent", (RenderFragment)RenderPatientPicker);
        builder.CloseComponent();

        // Both components receive the same Id, and the panel also gets the full patient record.
        if (_selectedPatient != null)
        {
            builder.OpenComponent<PatientAlertBanner>(35);
            builder.AddComponentParameter(36, "PatientId", _selectedPatient.Id);
            builder.CloseComponent();
            builder.AddMarkupContent(37, "\n    ");
            builder.OpenComponent<PatientPerioChartPanel>(38);
            builder.AddComponentParameter(39, "PatientId", _selectedPatient.Id);
            builder.AddComponentParameter(40, "Patient", _selectedPatient);
            builder.CloseComponent();
        }
    }

    private void RenderHeaderActions(RenderTreeBuilder builder)
    {
        // Returning early leaves the header's Actions slot empty until a patient is selected.
        if (_selectedPatient == null) return;

        builder.OpenComponent<MudButton>(13);
        builder.AddComponentParameter(14, "Variant", Variant.Text);
        builder.AddComponentParameter(15, "StartIcon", DentalChartIcon);
        // The lambda reads _selectedPatient when clicked. The path is relative, so NavigateTo
        // resolves it against the app's base URI, for example dental-chart/{id}.
        builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => NavigationManager.NavigateTo($"dental-chart/{_selectedPatient!.Id}")));
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(content =>
            content.AddContent(18, L["DentalChart"].Value)));
        builder.CloseComponent();
    }

    private void RenderPatientPicker(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudAutocomplete<PatientDto>>(24);
        builder.AddComponentParameter(25, "Label", L["SelectPatient"].Value);
        // The value is passed down on every render, so a patient loaded from the route also
        // appears in the box.
        builder.AddComponentParameter(26, "Value", _selectedPatient);
        builder.AddComponentParameter(27, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
        builder.AddComponentParameter(28, "ToStringFunc", new Func<PatientDto, string>(PatientLabel));
        builder.AddComponentParameter(29, "Dense", true);
        builder.AddComponentParameter(30, "Variant", Variant.Outlined);
        builder.AddComponentParameter(31, "AdornmentIcon", PatientIcon);
        builder.AddComponentParameter(32, "Adornment", Adornment.Start);
        // Clearing the text sets the value to null through ValueChanged, which hides the patient
        // components.
        builder.AddComponentParameter(33, "ResetValueOnEmptyText", true);
        builder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, new Action<PatientDto>(OnPatientSelected)));
        builder.CloseComponent();
    }

    protected override async Task OnParametersSetAsync()
    {
        // The patient is fetched only when the route id differs from the current selection, so
        // repeated renders with the same id skip the service call. A failed or empty lookup keeps
        // the previous selection: going from patient A's URL to an unknown id still shows A.
        if (PatientIdParam.HasValue && _selectedPatient?.Id != PatientIdParam.Value)
        {
            OperationResult<PatientDto?> result = await PatientService.GetPatientByIdAsync(PatientIdParam.Value);
            if (result.Valid && result.Response != null)
            {
                _selectedPatient = result.Response;
            }
        }
    }

    /// <summary>
    /// This builds the autocomplete text as "Code - Name"; a null patient gives an empty string.
    /// </summary>
    private static string PatientLabel(PatientDto? p) =>
        p is null ? string.Empty : $"{p.Code} - {p.Name}";

    private async Task<IEnumerable<PatientDto>> SearchPatients(string? value, CancellationToken ct)
    {
        // Blank or whitespace input returns no matches without calling the service.
        if (string.IsNullOrWhiteSpace(value)) return Array.Empty<PatientDto>();
        OperationResult<IEnumerable<PatientDto>> result = await PatientService.SearchPatientsAsync(value, ct);
        // An invalid result and a null list both become an empty sequence, so the autocomplete
        // never receives null.
        return result.Valid ? result.Response ?? Array.Empty<PatientDto>() : Array.Empty<PatientDto>();
    }

    private void OnPatientSelected(PatientDto? patient)
    {
        // This only sets the field. The EventCallback, created with this component as receiver,
        // triggers the re-render. The URL is not changed, so PatientIdParam can differ from the
        // patient shown.
        _selectedPatient = patient;
    }
}
