/*
 * A clinical page lets the user pick a patient by typed search and then shows that patient's
 * pregnancy panel, all inside a ModuleGuard for the PregnancyTracking module. The render tree is
 * built by hand: a title, a header, an autocomplete backed by SearchPatients, and the panel only
 * once a patient is chosen. _selectedPatient is the only state. It is set either by the
 * autocomplete's ValueChanged callback or, when the route carries a patient id, by
 * OnParametersSetAsync loading that patient.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.PatientRecord;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using ValmeRex.Services.Remoting;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

[Authorize]
[HybridPageAccess(RemoteAccess.Clinical)]
[Route("/pregnancy-tracking")]
[Route("/pregnancy-tracking/{PatientIdParam:guid}")]
public class PregnancyTracking : ComponentBase
{
    /// <summary>
    /// Inline SVG path markup, passed to the autocomplete as its start adornment icon.
    /// </summary>
    private const string PersonIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm0 2c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private IPatientService PatientService { get; set; } = default!;

    [Parameter] public Guid? PatientIdParam { get; set; }

    /// <summary>
    /// Null means no patient is chosen, which keeps the pregnancy panel out of the tree.
    /// </summary>
    private PatientDto? _selectedPatient;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "PregnancyTracking");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<PageTitle>(3);
            content.AddAttribute(4, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(5, L["PregnancyTracking"].Value);
                title.AddContent(6, " - ValmeRex");
            }));
            content.CloseComponent();
            content.AddMarkupContent(7, "\n\n");

            content.OpenComponent<PageHeader>(8);
            content.AddComponentParameter(9, "Title", L["PregnancyTracking"].Value);
            content.CloseComponent();
            content.AddMarkupContent(10, "\n\n");

            content.OpenComponent<MudPaper>(11);
            content.AddComponentParameter(12, "Class", "pa-4 mb-4");
            content.AddComponentParameter(13, "Elevation", 2);
            content.AddAttribute(14, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudAutocomplete<PatientDto>>(15);
                paper.AddComponentParameter(16, "Label", L["SelectPatient"].Value);
                // Feeding the selection back keeps the box in step when the route, not the user,
                // chose the patient.
                paper.AddComponentParameter(17, "Value", _selectedPatient);
                paper.AddComponentParameter(18, "SearchFunc",
                    new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
                paper.AddComponentParameter(19, "ToStringFunc",
                    new Func<PatientDto?, string>(p => p?.Name ?? string.Empty));
                paper.AddComponentParameter(20, "Dense", true);
                paper.AddComponentParameter(21, "Variant", Variant.Outlined);
                paper.AddComponentParameter(22, "AdornmentIcon", PersonIcon);
                paper.AddComponentParameter(23, "Adornment", Adornment.Start);
                // Clearing the typed text resets the chosen value instead of keeping the last
                // pick.
                paper.AddComponentParameter(24, "ResetValueOnEmptyText", true);
                paper.AddComponentParameter(25, "ValueChanged",
                    EventCallback.Factory.Create<PatientDto>(this, new Action<PatientDto>(OnPatientSelected)));
                paper.CloseComponent();
            }));
            content.CloseComponent();

            // The panel is added only after a selection exists, so it always gets a real patient
            // Id.
            if (_selectedPatient is not null)
            {
                content.OpenComponent<PatientPregnancyPanel>(26);
                content.AddComponentParameter(27, "PatientId", _selectedPatient.Id);
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken ct)
    {
        // Blank or whitespace-only input returns an empty list without calling the service.
        if (string.IsNullOrWhiteSpace(value))
            return [];

        var result = await PatientService.SearchPatientsAsync(value, ct);
        // An invalid result and a null Response both become an empty list, so the autocomplete
        // never gets null.
        return result.Valid ? result.Response ?? [] : [];
    }

    protected override async Task OnParametersSetAsync()
    {
        // A fetch happens only when the route id differs from the current selection. If the user
        // has picked another patient and parameters are set again with the same route id, the
        // route's patient is loaded back.
        if (PatientIdParam.HasValue && (_selectedPatient == null || _selectedPatient.Id != PatientIdParam.Value))
        {
            var result = await PatientService.GetPatientByIdAsync(PatientIdParam.Value);
            // A failed or empty lookup leaves the existing selection unchanged.
            if (result.Valid && result.Response is not null)
                _selectedPatient = result.Response;
        }
    }

    /// <summary>
    /// A null from the autocomplete clears the selection and hides the panel.
    /// </summary>
    private void OnPatientSelected(PatientDto? patient) => _selectedPatient = patient;
}
