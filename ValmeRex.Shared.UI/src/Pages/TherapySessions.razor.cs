/*
 * Renders a page where a clinician picks a patient in a search box and then sees that patient's
 * therapy sessions panel, all inside a module guard for the TherapySessions module. A route may
 * carry a patient id, which OnParametersSetAsync loads through the patient service. Otherwise the
 * autocomplete calls SearchPatients as text is typed, and OnPatientSelected stores the choice.
 * Both paths write the one _selectedPatient field, and the render tree shows the panel only while
 * that field is non-null.
 */
#nullable disable
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.PatientRecord;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages
{
    [Authorize]
    [HybridPageAccess(ValmeRex.Services.Remoting.RemoteAccess.Clinical)]
    [Route("/therapy-sessions")]
    [Route("/therapy-sessions/{PatientIdParam:guid}")]
    public class TherapySessions : ComponentBase
    {
        /// <summary>
        /// SVG path markup handed to the autocomplete as its start adornment icon.
        /// </summary>
        private const string PersonIcon =
            "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm0 2c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";

        [Inject] private IStringLocalizer<AppStrings> L { get; set; }
        [Inject] private IPatientService PatientService { get; set; }

        [Parameter] public Guid? PatientIdParam { get; set; }

        /// <summary>
        /// Null until a patient is chosen or loaded from the route; read by the render tree and
        /// written by the load and selection methods.
        /// </summary>
        private PatientDto _selectedPatient;

        /// <summary>
        /// The tree is built by hand with fixed sequence numbers so Blazor's diff can match frames
        /// between renders; the conditional panel keeps its own numbers 26–27, so its presence or
        /// absence does not shift any other frame.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ModuleGuard>(0);
            builder.AddComponentParameter(1, "Module", "TherapySessions");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<PageTitle>(3);
                content.AddAttribute(4, "ChildContent", (RenderFragment)(title =>
                {
                    title.AddContent(5, (string)L["TherapySessions"]);
                    title.AddContent(6, " - ValmeRex");
                }));
                content.CloseComponent();
                content.AddMarkupContent(7, "\n\n");

                content.OpenComponent<PageHeader>(8);
                content.AddComponentParameter(9, "Title", (string)L["TherapySessions"]);
                content.CloseComponent();
                content.AddMarkupContent(10, "\n\n");

                content.OpenComponent<MudPaper>(11);
                content.AddComponentParameter(12, "Class", "pa-4 mb-4");
                content.AddComponentParameter(13, "Elevation", 2);
                content.AddAttribute(14, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudAutocomplete<PatientDto>>(15);
                    paper.AddComponentParameter(16, "Label", (string)L["SelectPatient"]);
                    // Value plus ValueChanged form a manual two-way binding to _selectedPatient.
                    paper.AddComponentParameter(17, "Value", _selectedPatient);
                    paper.AddComponentParameter(18, "SearchFunc",
                        new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
                    paper.AddComponentParameter(19, "ToStringFunc",
                        new Func<PatientDto, string>(p => p?.Name ?? string.Empty));
                    paper.AddComponentParameter(20, "Dense", true);
                    paper.AddComponentParameter(21, "Variant", Variant.Outlined);
                    paper.AddComponentParameter(22, "AdornmentIcon", PersonIcon);
                    paper.AddComponentParameter(23, "Adornment", Adornment.Start);
                    // Clearing the text resets the value to null, which reaches OnPatientSelected
                    // and hides the panel.
                    paper.AddComponentParameter(24, "ResetValueOnEmptyText", true);
                    paper.AddComponentParameter(25, "ValueChanged",
                        EventCallback.Factory.Create<PatientDto>(this, OnPatientSelected));
                    paper.CloseComponent();
                }));
                content.CloseComponent();

                // PatientId is taken from the selected patient's Id, so the panel follows
                // whichever patient is current.
                if (_selectedPatient != null)
                {
                    content.OpenComponent<PatientTherapySessionsPanel>(26);
                    content.AddComponentParameter(27, "PatientId", _selectedPatient.Id);
                    content.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs on every parameter set; the id comparison skips a reload when the route's patient
        /// is already selected. On the plain route, or when the lookup is invalid or returns null,
        /// the current selection is left as it is.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // When navigated via /therapy-sessions/{PatientIdParam}, load the patient directly.
            if (PatientIdParam is { } patientId && _selectedPatient?.Id != patientId)
            {
                var result = await PatientService.GetPatientByIdAsync(patientId);
                if (result.Valid && result.Response is { } pat)
                    _selectedPatient = pat;
            }
        }

        private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken ct)
        {
            // Blank or whitespace text returns no options without calling the service.
            if (string.IsNullOrWhiteSpace(value))
                return [];

            var result = await PatientService.SearchPatientsAsync(value, ct);
            // An invalid result and a null response both give an empty list.
            return result.Valid ? (result.Response ?? []) : [];
        }

        private void OnPatientSelected(PatientDto patient)
        {
            // Because the callback was created with this component as receiver, Blazor re-renders
            // after this runs, so the panel appears or disappears without an explicit
            // StateHasChanged.
            _selectedPatient = patient;
        }
    }
}
