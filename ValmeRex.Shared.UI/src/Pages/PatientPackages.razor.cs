/*
 * Shows the patient packages page: the user picks a patient with a search box, and that patient's
 * packages panel is shown below it. The patient can also come from the route id. Rendering is
 * built by hand in BuildRenderTree from two fields: _selectedPatient decides whether the panel or
 * an info alert is shown, and _loadedPatientId remembers which route id was last loaded.
 * OnInitializedAsync loads the route patient, and OnParametersSetAsync runs it again only when the
 * route id changes.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.PatientRecord;
using ValmeRex.Shared.UI.Components.Primitives;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

[Authorize]
[Shared.UI.Services.HybridPageAccess(ValmeRex.Services.Remoting.RemoteAccess.Billing)]
[Route("/patient-packages")]
[Route("/patient-packages/{PatientId:guid}")]
public class PatientPackages : ComponentBase
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private IPatientService PatientService { get; set; } = default!;

    [Parameter] public Guid? PatientId { get; set; }

    private PatientDto? _selectedPatient;
    /// <summary>
    /// The route id that the last load used. The search box never changes it, so route changes are
    /// compared against the route and not against what was picked.
    /// </summary>
    private Guid? _loadedPatientId;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Everything on the page is the child content of a ModuleGuard for the "Billing" module.
        // The sequence numbers are fixed literals because Blazor matches them between renders to
        // diff the tree.
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "Billing");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<PageHeader>(3);
            content.AddComponentParameter(4, "Title", (string)L["PatientPackages"]);
            content.CloseComponent();
            content.AddMarkupContent(5, "\n\n");
            content.OpenComponent<MudPaper>(6);
            content.AddComponentParameter(7, "Class", "pa-3 mb-3");
            content.AddComponentParameter(8, "Outlined", true);
            content.AddAttribute(9, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudAutocomplete<PatientDto>>(10);
                paper.AddComponentParameter(11, "Label", (string)L["SearchPatient"]);
                paper.AddComponentParameter(12, "Value", _selectedPatient);
                paper.AddComponentParameter(13, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
                paper.AddComponentParameter(14, "ToStringFunc", new Func<PatientDto, string>(p => p?.Name ?? ""));
                paper.AddComponentParameter(15, "Dense", true);
                // When the text is cleared, the value resets to null through ValueChanged, so
                // OnPatientSelected(null) runs and the alert comes back.
                paper.AddComponentParameter(16, "ResetValueOnEmptyText", true);
                paper.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, OnPatientSelected));
                paper.AddComponentParameter(18, "Variant", Variant.Outlined);
                paper.AddComponentParameter(19, "Margin", Margin.Dense);
                paper.AddComponentParameter(20, "AdornmentIcon", Icons.Material.Filled.Person);
                paper.AddComponentParameter(21, "Adornment", Adornment.Start);
                paper.CloseComponent();
            }));
            content.CloseComponent();

            // The two branches use distinct sequence numbers (22–23 and 24–27) so the diff can
            // tell the panel and the alert apart.
            if (_selectedPatient is not null)
            {
                content.OpenComponent<PatientPackagesPanel>(22);
                content.AddComponentParameter(23, "PatientId", _selectedPatient.Id);
                content.CloseComponent();
            }
            else
            {
                content.OpenComponent<MudAlert>(24);
                content.AddComponentParameter(25, "Severity", Severity.Info);
                content.AddAttribute(26, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddContent(27, (string)L["SelectPatientToViewPackages"]);
                }));
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // This is recorded before the await, so it matches PatientId even if the lookup fails or
        // returns an invalid result.
        _loadedPatientId = PatientId;
        if (PatientId.HasValue)
        {
            var result = await PatientService.GetPatientByIdAsync(PatientId.Value);
            if (result.Valid && result.Response is not null)
            {
                _selectedPatient = result.Response;
            }
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // On first load Blazor calls OnInitializedAsync before this method, so the ids already
        // match and no second fetch happens. For example, going from /patient-packages/A to
        // /patient-packages/B makes B differ from A and triggers a reload.
        if (PatientId == _loadedPatientId) return;
        // The old patient is cleared first, so a failed lookup for the new id shows the alert and
        // not the previous patient's packages.
        _selectedPatient = null;
        await OnInitializedAsync();
    }

    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken ct)
    {
        // Blank or whitespace text returns no matches without calling the service.
        if (string.IsNullOrWhiteSpace(value)) return Enumerable.Empty<PatientDto>();
        var result = await PatientService.SearchPatientsAsync(value, ct);
        // An invalid result or a null response both become an empty list, so the autocomplete
        // never receives null.
        return result.Valid ? result.Response ?? Enumerable.Empty<PatientDto>() : Enumerable.Empty<PatientDto>();
    }

    private void OnPatientSelected(PatientDto? patient)
    {
        _selectedPatient = patient;
    }
}
