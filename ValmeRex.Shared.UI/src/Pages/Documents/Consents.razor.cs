/*
 * Blazor page that lets the user pick a patient through an autocomplete, then shows that patient's
 * consents panel, with the consent template card always rendered below it. Templates are loaded on
 * initialization and reloaded whenever the panel or the card raises its change callback, and both
 * children receive the same list. A patientId query value preselects the patient and asks the
 * panel to start with its form open. Any later selection made by hand clears that request.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.PatientRecord;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI;

namespace ValmeRex.Shared.UI.Pages.Documents;

[Authorize]
[Route("/consents")]
[Route("/consent-management")]
public class Consents : ComponentBase
{
    /// <summary>
    /// SVG path markup used as the autocomplete's leading adornment icon.
    /// </summary>
    private const string PersonIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm0 2c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";

    private List<ConsentTemplateDto> _templates = new();
    private PatientDto? _filterPatient;
    /// <summary>
    /// Set only when the patient came from the query string, passed to the panel as StartWithForm,
    /// and reset by any selection made by hand.
    /// </summary>
    private bool _openForm;

    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = default!;

    [Inject]
    private IPatientService PatientService { get; set; } = default!;

    [Inject]
    private IConsentService ConsentService { get; set; } = default!;

    [SupplyParameterFromQuery(Name = "patientId")]
    public Guid? PatientIdQuery { get; set; }

    /// <summary>
    /// The render tree is built by hand, so each sequence number is a fixed literal per call site,
    /// letting the diff match frames across renders; numbers must not be computed or reused.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", L["ConsentForms"].Value);
        builder.CloseComponent();
        builder.AddMarkupContent(2, "\n");

        builder.OpenComponent<MudPaper>(3);
        builder.AddComponentParameter(4, "Class", "pa-3 mb-3");
        builder.AddComponentParameter(5, "Outlined", true);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudAutocomplete<PatientDto>>(7);
            paper.AddComponentParameter(8, "Label", L["SearchByPatient"].Value);
            paper.AddComponentParameter(9, "Value", _filterPatient);
            paper.AddComponentParameter(10, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
            paper.AddComponentParameter(11, "ToStringFunc", new Func<PatientDto?, string>(p => p?.Name ?? ""));
            // When the search text is cleared, the value becomes null, and OnFilterPatientChanged
            // then swaps the panel back for the info alert.
            paper.AddComponentParameter(12, "ResetValueOnEmptyText", true);
            paper.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<PatientDto?>(this, OnFilterPatientChanged));
            paper.AddComponentParameter(14, "Variant", Variant.Outlined);
            paper.AddComponentParameter(15, "Margin", Margin.Dense);
            paper.AddComponentParameter(16, "AdornmentIcon", PersonIcon);
            paper.AddComponentParameter(17, "Adornment", Adornment.Start);
            paper.CloseComponent();
        }));
        builder.CloseComponent();

        // The panel is rendered only once a patient is selected; otherwise an info alert asks the
        // user to pick one.
        if (_filterPatient is not null)
        {
            builder.OpenComponent<PatientConsentsPanel>(18);
            builder.AddComponentParameter(19, "PatientId", _filterPatient.Id);
            builder.AddComponentParameter(20, "StartWithForm", _openForm);
            builder.AddComponentParameter(21, "Templates", _templates);
            builder.AddComponentParameter(22, "TemplatesChanged", EventCallback.Factory.Create(this, LoadTemplatesAsync));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudAlert>(23);
            builder.AddComponentParameter(24, "Severity", Severity.Info);
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(alert =>
            {
                alert.AddContent(26, L["SelectPatientToViewConsents"].Value);
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<ConsentTemplatesCard>(27);
        // Both children get the same _templates instance, and LoadTemplatesAsync replaces it with
        // a new list rather than mutating it, so a reload reaches them as a new reference on the
        // next render.
        builder.AddComponentParameter(28, "Templates", (IReadOnlyList<ConsentTemplateDto>)_templates);
        builder.AddComponentParameter(29, "Changed", EventCallback.Factory.Create(this, LoadTemplatesAsync));
        builder.AddComponentParameter(30, "Class", "mt-4");
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Templates load first, so the card has data even when the patient lookup below fails.
        await LoadTemplatesAsync();
        if (PatientIdQuery.HasValue)
        {
            var r = await PatientService.GetPatientByIdAsync(PatientIdQuery.Value);
            // An invalid result or a null patient leaves the page as if no query value were given.
            if (r.Valid && r.Response is not null)
            {
                _openForm = true;
                _filterPatient = r.Response;
            }
        }
    }

    /// <summary>
    /// On an invalid result or any exception, the previous list is kept unchanged.
    /// </summary>
    private async Task LoadTemplatesAsync()
    {
        try
        {
            var r = await ConsentService.GetTemplatesAsync();
            if (r.Valid && r.Response is not null) _templates = r.Response.ToList();
        }
        catch { }
    }

    private async Task<IEnumerable<PatientDto>> SearchPatients(string term, CancellationToken ct)
    {
        // A blank term returns an empty result without calling the service.
        if (string.IsNullOrWhiteSpace(term)) return [];
        var r = await PatientService.SearchPatientsAsync(term, ct);
        // An invalid result and a null response both yield an empty sequence.
        return r.Valid ? r.Response ?? [] : [];
    }

    private void OnFilterPatientChanged(PatientDto? patient)
    {
        // A selection made by hand, including clearing it to null, never opens the form.
        _openForm = false;
        _filterPatient = patient;
    }
}
