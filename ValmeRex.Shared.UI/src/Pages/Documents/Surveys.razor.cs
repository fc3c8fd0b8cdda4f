/*
 * Code-behind for a Blazor page that lists surveys, edits one in a form, and shows statistics or
 * responses for a chosen survey. All data goes through the injected survey service. Each
 * successful create, update or delete reloads the whole list. Boolean flags decide which panel is
 * visible, and the statistics and responses panels replace each other. Failed saves and deletes
 * are shown in a snackbar, while failed loads change nothing on screen.
 */
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.DTOs;
using ValmeRex.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Text.Json;

namespace ValmeRex.Shared.UI.Pages.Documents
{
    public partial class Surveys
    {
        [Inject] private ISurveyService SurveyService { get; set; } = default!;
        [Inject] private IDialogService DialogService { get; set; } = default!;
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
        [Inject] private ISnackbar Snackbar { get; set; } = default!;

        /// <summary>
        /// Replaced only when a fetch is valid and returns a non-null list, so a failed reload
        /// keeps the rows already shown.
        /// </summary>
        private List<SurveyDto> _surveys = new();
        private List<SurveyResponseDto> _responses = new();
        /// <summary>
        /// Starts as true so the first render shows the loading state before OnInitializedAsync
        /// finishes.
        /// </summary>
        private bool _isLoading = true;
        private bool _showForm;
        private bool _showStatistics;
        private bool _showResponses;
        private SurveyDto? _editingSurvey;
        private SurveyStatisticsDto? _statistics;
        private string _statisticsSurveyTitle = string.Empty;
        private string _responsesSurveyTitle = string.Empty;

        protected override async Task OnInitializedAsync()
        {
            await LoadSurveys();
        }

        private async Task LoadSurveys()
        {
            // The finally block clears the flag even when the service call throws, though the
            // exception still propagates.
            _isLoading = true;
            try
            {
                var result = await SurveyService.GetAllSurveysAsync();
                if (result.Valid && result.Response != null)
                {
                    _surveys = result.Response.ToList();
                }
            }
            finally
            {
                _isLoading = false;
            }
        }

        private void AddSurvey()
        {
            // Id is not set here, so the survey keeps whatever Id SurveyDto starts with, and
            // SaveSurvey creates it when that Id is Guid.Empty.
            _editingSurvey = new SurveyDto { IsActive = true };
            _showForm = true;
        }

        private void EditSurvey(SurveyDto s)
        {
            // The form binds to a copy of this list row, so the table keeps the stored values and
            // Cancel only hides the form.
            _editingSurvey = JsonSerializer.Deserialize<SurveyDto>(JsonSerializer.Serialize(s));
            _showForm = true;
        }

        private async Task SaveSurvey()
        {
            // A blank or whitespace title returns with no message and leaves the form open.
            if (_editingSurvey == null || string.IsNullOrWhiteSpace(_editingSurvey.Title)) return;

            // Guid.Empty marks a survey that has never been stored, so it is created rather than
            // updated.
            var result = _editingSurvey.Id != Guid.Empty
                ? await SurveyService.UpdateSurveyAsync(_editingSurvey)
                : await SurveyService.CreateSurveyAsync(_editingSurvey);

            if (result.Valid)
            {
                Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
                // On failure the form stays open with the user's edits so the save can be retried.
                _showForm = false;
                await LoadSurveys();
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }

        private async Task DeleteSurvey(SurveyDto s)
        {
            // Nothing is deleted if the confirmation dialog is declined.
            if (!await ValmeRex.Shared.UI.Services.DialogConfirmations.ConfirmDeleteAsync(DialogService, L, s.Title)) return;

            var result = await SurveyService.DeleteSurveyAsync(s.Id);
            if (result.Valid)
            {
                Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
                await LoadSurveys();
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }

        private async Task ViewStatistics(SurveyDto s)
        {
            // An invalid or empty result leaves the current panels as they are and shows no
            // message.
            var result = await SurveyService.GetSurveyStatisticsAsync(s.Id);
            if (result.Valid && result.Response != null)
            {
                _statistics = result.Response;
                _statisticsSurveyTitle = s.Title;
                _showStatistics = true;
                // Only one of the statistics and responses panels is visible at a time.
                _showResponses = false;
            }
        }

        private async Task ViewResponses(SurveyDto s)
        {
            var result = await SurveyService.GetSurveyResponsesAsync(s.Id);
            if (result.Valid && result.Response != null)
            {
                _responses = result.Response.ToList();
                // The title is stored for the panel heading, because _responses holds only the
                // response rows.
                _responsesSurveyTitle = s.Title;
                _showResponses = true;
                _showStatistics = false;
            }
        }
    }
}
