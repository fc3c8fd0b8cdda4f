/*
 * Backs a page for recording and reviewing patient satisfaction surveys. On first load it fetches
 * aggregate statistics and then the 50 most recent surveys, each with its own loading flag. A
 * patient search feeds the selection handler, which copies the chosen patient's Id into the
 * pending create DTO, and submitting stamps the slider's NPS value onto it. After a successful
 * create or confirmed delete, both statistics and the recent list are reloaded so the page
 * reflects the change; failures show the service's error message instead.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages
{
    [Authorize]
    [Route("/satisfaction-surveys")]
    public partial class SatisfactionSurveys : ComponentBase
    {
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
        [Inject] private IDialogService DialogService { get; set; } = default!;
        [Inject] private ISnackbar Snackbar { get; set; } = default!;
        [Inject] private IPatientService PatientService { get; set; } = default!;
        [Inject] private ISatisfactionSurveyService SurveyService { get; set; } = default!;

        private bool _isLoadingStats;
        private bool _isLoadingRecent;
        private SatisfactionStatisticsDto? _stats;
        /// <summary>
        /// Starts empty so the page can render before the first load, and is replaced only on a
        /// valid response, so a failed reload keeps the previous list.
        /// </summary>
        private List<SatisfactionSurveyDto> _recentSurveys = new();

        private PatientDto? _surveyPatient;
        private SatisfactionSurveyCreateDto _newSurvey = new();
        /// <summary>
        /// Kept apart from _newSurvey and copied into it only at submit time.
        /// </summary>
        private int _npsSlider = 5;

        protected override async Task OnInitializedAsync()
        {
            // The two loads run one after the other, not in parallel.
            await LoadStatistics();
            await LoadRecent();
        }

        private async Task LoadStatistics()
        {
            _isLoadingStats = true;
            var result = await SurveyService.GetStatisticsAsync();
            if (result.Valid)
                _stats = result.Response;
            _isLoadingStats = false;
        }

        private async Task LoadRecent()
        {
            _isLoadingRecent = true;
            var result = await SurveyService.GetRecentSurveysAsync(50);
            if (result.Valid)
                _recentSurveys = result.Response.ToList();
            _isLoadingRecent = false;
        }

        private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken ct)
        {
            // Blank or whitespace input returns no matches without calling the service.
            if (string.IsNullOrWhiteSpace(value))
                return Enumerable.Empty<PatientDto>();
            var result = await PatientService.SearchPatientsAsync(value, ct);
            return result.Valid ? result.Response : Enumerable.Empty<PatientDto>();
        }

        private void OnSurveyPatientSelected(PatientDto? patient)
        {
            _surveyPatient = patient;
            // Clearing the selection leaves the previously chosen PatientId in _newSurvey.
            if (patient != null)
                _newSurvey.PatientId = patient.Id;
        }

        private async Task SubmitSurvey()
        {
            _newSurvey.NpsScore = _npsSlider;
            var result = await SurveyService.CreateSurveyAsync(_newSurvey);
            if (result.Valid)
            {
                Snackbar.Add(L["SurveySubmitted"], Severity.Success);
                // Fresh DTO, cleared patient and slider back to 5 reset the form before the
                // reload.
                _newSurvey = new SatisfactionSurveyCreateDto();
                _surveyPatient = null;
                _npsSlider = 5;
                await LoadStatistics();
                await LoadRecent();
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }

        private async Task DeleteSurvey(SatisfactionSurveyDto survey)
        {
            // Returns without deleting when the user declines the prompt, which names the survey's
            // patient.
            if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, survey.PatientName))
                return;

            var result = await SurveyService.DeleteSurveyAsync(survey.Id);
            if (result.Valid)
            {
                Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
                await LoadStatistics();
                await LoadRecent();
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }

        /// <summary>
        /// Bands an average rating by lower bound: 4.2 gives Success, 3.5 Info, 2.0 Warning, and
        /// anything under 2 gives Error.
        /// </summary>
        private static Color GetRatingColor(double rating) => rating switch
        {
            >= 4 => Color.Success,
            >= 3 => Color.Info,
            >= 2 => Color.Warning,
            _ => Color.Error
        };
    }
}
