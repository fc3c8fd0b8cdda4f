/*
 * Backs an authorized telehealth page that lists upcoming sessions and lets the user create, start
 * and end them through ITelehealthService. Initialization loads the list; each successful create,
 * start or end shows a localized snackbar and reloads the list from the service. Failures show the
 * result's error message and leave the list unchanged. ShowCreateForm must run before
 * CreateSession does anything.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Communication
{
    [Authorize]
    [Microsoft.AspNetCore.Components.Route("/telehealth")]
    public partial class Telehealth
    {
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        [Inject] private ITelehealthService TelehealthService { get; set; } = null!;

        private List<TelehealthSessionDto> _sessions = new();
        /// <summary>
        /// Starts true so the first render, before OnInitializedAsync finishes, is treated as
        /// loading.
        /// </summary>
        private bool _isLoading = true;
        private bool _showForm;
        private TelehealthSessionCreateDto? _createDto;

        protected override async Task OnInitializedAsync()
        {
            await LoadSessions();
        }

        private async Task LoadSessions()
        {
            _isLoading = true;
            try
            {
                var result = await TelehealthService.GetUpcomingSessionsAsync();
                // On an invalid or empty result the previous list stays in place; the finally
                // block still clears the loading flag, also when the call throws.
                if (result.Valid && result.Response != null)
                {
                    _sessions = result.Response.ToList();
                }
            }
            finally
            {
                _isLoading = false;
            }
        }

        private void ShowCreateForm()
        {
            // A new DTO each time discards any input from an earlier opening of the form.
            _createDto = new TelehealthSessionCreateDto();
            _showForm = true;
        }

        private async Task CreateSession()
        {
            // Without a prior ShowCreateForm call there is nothing to submit, so this returns
            // silently.
            if (_createDto == null) return;

            var result = await TelehealthService.CreateSessionAsync(_createDto);
            if (result.Valid)
            {
                Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
                _showForm = false;
                await LoadSessions();
            }
            else
            {
                // On failure the form stays open with the entered values so the user can correct
                // and resubmit.
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }

        private async Task StartSession(TelehealthSessionDto session)
        {
            var result = await TelehealthService.StartSessionAsync(session.Id);
            if (result.Valid)
            {
                Snackbar.Add(L["SessionStarted"], Severity.Success);
                // Reloading picks up the status change made by the service.
                await LoadSessions();
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }

        private async Task EndSession(TelehealthSessionDto session)
        {
            var result = await TelehealthService.EndSessionAsync(session.Id);
            if (result.Valid)
            {
                Snackbar.Add(L["SessionEnded"], Severity.Success);
                await LoadSessions();
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive; null or any other text, e.g. "inprogress", falls
        /// to Neutral.
        /// </summary>
        private StatusTone GetStatusTone(string? status) => status switch
        {
            "Scheduled" => StatusTone.Info,
            "InProgress" => StatusTone.Warning,
            "Completed" => StatusTone.Success,
            "Cancelled" => StatusTone.Danger,
            _ => StatusTone.Neutral
        };
    }
}
