/*
 * Blazor page that lists pre-visit questionnaires and edits them in a form. Load fetches the list
 * from the questionnaire service and runs on initialization and after each successful save. Add
 * and Edit fill `_editing` and open the form, Save passes `_editing` to the service's create call,
 * and Cancel clears both. Delete asks for confirmation first and then removes the entry from the
 * local list.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Text.Json;

namespace ValmeRex.Shared.UI.Pages.Scheduling
{
    [Authorize]
    [Route("/pre-visit-questionnaires")]
    public partial class PreVisitQuestionnaires : ComponentBase
    {
        /// <summary>
        /// Rows shown on the page; only a valid load replaces them.
        /// </summary>
        private List<PreVisitQuestionnaireDto> _items = new();
        /// <summary>
        /// Working copy bound to the form; null whenever Cancel has closed it.
        /// </summary>
        private PreVisitQuestionnaireDto? _editing;
        private bool _isLoading;
        private bool _showForm;

        #region Injected Services

        [Inject]
        private IStringLocalizer<AppStrings> L { get; set; } = default!;

        [Inject]
        private IDialogService DialogService { get; set; } = default!;

        [Inject]
        private ISnackbar Snackbar { get; set; } = default!;

        [Inject]
        private IPreVisitQuestionnaireService QuestionnaireService { get; set; } = default!;

        #endregion

        // Lifecycle - on initialized.
        protected override async Task OnInitializedAsync()
        {
            await Load();
        }

        // Function - data load.
        private async Task Load()
        {
            _isLoading = true;

            var result =
                await QuestionnaireService.GetQuestionnairesAsync();

            // On an invalid result `_items` keeps its previous contents; a valid result with a
            // null Response empties the list.
            if (result.Valid)
            {
                _items =
                    result.Response?.ToList()
                    ?? new List<PreVisitQuestionnaireDto>();
            }

            _isLoading = false;
        }

        // Event handler - add.
        private void Add()
        {
            _editing = new PreVisitQuestionnaireDto();
            _showForm = true;
        }

        // Event handler - edit.
        private void Edit(PreVisitQuestionnaireDto item)
        {
            // The JSON round trip builds a separate copy, so form edits leave the listed item
            // unchanged until a save reloads the list.
            _editing = JsonSerializer.Deserialize<PreVisitQuestionnaireDto>(JsonSerializer.Serialize(item));
            _showForm = true;
        }

        // Event handler - cancel.
        private void Cancel()
        {
            _editing = null;
            _showForm = false;
        }

        // Event handler - save.
        private async Task Save()
        {
            // Save does nothing while no form copy exists.
            if (_editing is null)
            {
                return;
            }

            var result =
                await QuestionnaireService.CreateQuestionnaireAsync(
                    _editing);

            if (result.Valid)
            {
                Snackbar.Add(
                    L["Saved"],
                    Severity.Success);

                _showForm = false;
                // The list is refetched from the service rather than updated in place.
                await Load();
            }
            else
            {
                Snackbar.Add(
                    result.GetErrorMessage(),
                    Severity.Error);
            }
        }

        // Event handler - delete.
        private async Task Delete(Guid id)
        {
            // If the id is not in `_items`, the confirmation receives a null name.
            if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, _items.FirstOrDefault(x => x.Id == id)?.Name))
            {
                return;
            }

            var result =
                await QuestionnaireService.DeleteQuestionnaireAsync(
                    id);

            if (result.Valid)
            {
                // Removes every local entry with this id, without calling Load.
                _items.RemoveAll(x => x.Id == id);

                Snackbar.Add(
                    L["Deleted"],
                    Severity.Success);
            }
            else
            {
                Snackbar.Add(
                    result.GetErrorMessage(),
                    Severity.Error);
            }
        }
    }
}
