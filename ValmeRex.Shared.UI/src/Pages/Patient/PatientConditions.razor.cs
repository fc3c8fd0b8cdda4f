/*
 * Renders an authorized page where a patient is chosen through a search box, and that patient's
 * problem list is then shown. The render tree is built by hand: a header, then a card holding an
 * autocomplete and, below it, either a prompt or a PatientProblemListCard. The autocomplete
 * fetches matches through SearchPatients and writes the chosen patient into _selectedPatient. That
 * field is the page's only state, and it decides which of the two blocks is rendered.
 */
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.Remoting;
using ValmeRex.Shared.UI.Components.Patient;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Shared.UI.Pages.Patient;

[Authorize]
[HybridPageAccess(RemoteAccess.Patients)]
[Route("/patient-conditions")]
public class PatientConditions : ComponentBase
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private IPatientService PatientService { get; set; } = default!;

    /// <summary>
    /// Stays null until a patient is picked, and holds null again whenever the autocomplete reports
    /// a cleared value.
    /// </summary>
    private PatientDto? _selectedPatient;

    /// <summary>
    /// Sequence numbers are hard-coded and unique across the method, nested fragments included, so
    /// Blazor's diff can match frames between renders; renumbering them carelessly breaks that
    /// matching.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", (string)L["PatientConditions"]);
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(4);
            card.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudAutocomplete<PatientDto>>(6);
                content.AddComponentParameter(7, "Variant", Variant.Outlined);
                content.AddComponentParameter(8, "Label", (string)L["SearchPatient"]);
                content.AddComponentParameter(9, "Value", _selectedPatient);
                content.AddComponentParameter(10, "SearchFunc",
                    new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
                content.AddComponentParameter(11, "ToStringFunc",
                    new Func<PatientDto, string>(p => p?.Name ?? string.Empty));
                content.AddComponentParameter(12, "Dense", true);
                content.AddComponentParameter(13, "ResetValueOnEmptyText", true);
                content.AddComponentParameter(14, "ValueChanged",
                    EventCallback.Factory.Create<PatientDto>(this, p => { _selectedPatient = p; }));
                content.AddComponentParameter(15, "Class", "mb-4");
                content.CloseComponent();

                if (_selectedPatient != null)
                {
                    content.OpenComponent<PatientProblemListCard>(16);
                    content.AddComponentParameter(17, "PatientId", _selectedPatient.Id);
                    content.CloseComponent();
                }
                else
                {
                    content.OpenComponent<MudText>(18);
                    content.AddComponentParameter(19, "Typo", Typo.body2);
                    content.AddComponentParameter(20, "Color", Color.Secondary);
                    content.AddAttribute(21, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(22, (string)L["SelectPatient"]);
                    }));
                    content.CloseComponent();
                }
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken ct)
    {
        // A null query is sent as an empty string; a result that is not Valid gives an empty list,
        // so the dropdown just shows no matches.
        var result = await PatientService.SearchPatientsAsync(value ?? "", ct);
        return !result.Valid ? [] : result.Response;
    }
}
