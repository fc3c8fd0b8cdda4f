/*
 * Shows the patient relationships page: a search box picks a patient, whose relationships panel
 * then appears, with the route id as an optional starting patient. BuildRenderTree renders from
 * _selectedPatient alone and shows nothing below the search box until a patient is set.
 * OnParametersSetAsync fetches the route patient only when it differs from the current selection.
 * SearchPatients feeds the autocomplete, and OnPatientSelected stores its choice.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.PatientRecord;
using ValmeRex.Shared.UI.Components.Primitives;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

[Authorize]
[Shared.UI.Services.HybridPageAccess(ValmeRex.Services.Remoting.RemoteAccess.Patients)]
[Route("/patient-relationships")]
[Route("/patient-relationships/{PatientId:guid}")]
public class PatientRelationships : ComponentBase
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private IPatientService PatientService { get; set; } = default!;

    [Parameter]
    public Guid? PatientId { get; set; }

    /// <summary>
    /// The only page state, set either by the route lookup or by the autocomplete.
    /// </summary>
    private PatientDto? _selectedPatient;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        // Everything on the page is the child content of a ModuleGuard for the "Patients" module,
        // and the sequence numbers are fixed literals that Blazor uses for diffing.
        builder.AddComponentParameter(1, "Module", "Patients");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<PageHeader>(3);
            content.AddComponentParameter(4, "Title", (string)L["PatientRelationships"]);
            content.CloseComponent();
            content.AddMarkupContent(5, "\n\n");
            content.OpenComponent<MudPaper>(6);
            content.AddComponentParameter(7, "Class", "pa-3 mb-3");
            content.AddComponentParameter(8, "Outlined", true);
            content.AddAttribute(9, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudAutocomplete<PatientDto>>(10);
                paper.AddComponentParameter(11, "Variant", Variant.Outlined);
                paper.AddComponentParameter(12, "Label", (string)L["SearchPatient"]);
                paper.AddComponentParameter(13, "Value", _selectedPatient);
                paper.AddComponentParameter(14, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
                paper.AddComponentParameter(15, "ToStringFunc", new Func<PatientDto, string>(p => p?.Name ?? string.Empty));
                paper.AddComponentParameter(16, "Dense", true);
                paper.AddComponentParameter(17, "ResetValueOnEmptyText", true);
                paper.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, OnPatientSelected));
                paper.AddComponentParameter(19, "Margin", Margin.Dense);
                paper.AddComponentParameter(20, "Style", "min-width:220px;");
                paper.CloseComponent();
            }));
            content.CloseComponent();

            // There is no else branch, so with no patient only the header and the search box
            // render.
            if (_selectedPatient is not null)
            {
                content.OpenComponent<PatientRelationshipsPanel>(21);
                content.AddComponentParameter(22, "PatientId", _selectedPatient.Id);
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    protected override async Task OnParametersSetAsync()
    {
        // The fetch happens only when the route carries an id that differs from the selection. For
        // example, with route id A and A already selected, nothing is fetched. If the user picked
        // B and parameters are set again, A is fetched and replaces B. A null PatientId keeps
        // whatever is selected.
        if (PatientId.HasValue && (_selectedPatient is null || _selectedPatient.Id != PatientId.Value))
        {
            var result = await PatientService.GetPatientByIdAsync(PatientId.Value);
            // A failed or invalid lookup leaves the current selection as it was.
            if (result.Valid && result.Response is not null)
            {
                _selectedPatient = result.Response;
            }
        }
    }

    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken cancellationToken)
    {
        // Blank text short-circuits to no matches without a service call.
        if (string.IsNullOrWhiteSpace(value)) return Enumerable.Empty<PatientDto>();

        var result = await PatientService.SearchPatientsAsync(value, cancellationToken);
        // An invalid result and a null response both map to an empty sequence.
        return result.Valid ? result.Response ?? Enumerable.Empty<PatientDto>() : Enumerable.Empty<PatientDto>();
    }

    private void OnPatientSelected(PatientDto? patient)
    {
        // A null value here, from clearing the text, hides the relationships panel on the next
        // render.
        _selectedPatient = patient;
    }
}
