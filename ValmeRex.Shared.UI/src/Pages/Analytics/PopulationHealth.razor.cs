/*
 * Shows a page of population cohorts fetched from the cohort service, with a form to add or edit
 * one and a confirmed delete. Load replaces the list. AddCohort and EditCohort set the cohort
 * being edited and open the form. SaveCohort sends it to create or update, and both save and
 * delete reload the list when they succeed.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Text.Json;

namespace ValmeRex.Shared.UI.Pages.Analytics;

[Authorize]
[Authorize]
[Route("/population-health")]
public partial class PopulationHealth : ComponentBase
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IPopulationHealthService Service { get; set; } = default!;
    private List<PopulationCohortDto> _cohorts = new();
    /// <summary>
    /// Cancel sets this to null, and SaveCohort returns early when it is null.
    /// </summary>
    private PopulationCohortDto _editingCohort = default!;
    private bool _isLoading;
    private bool _showForm;

    protected override async Task OnInitializedAsync()
    {
        await Load();
    }

    private async Task Load()
    {
        _isLoading = true;
        var result = await Service.GetCohortsAsync();
        // When the call fails or has no response, the old list stays and no error is shown.
        if (result.Valid && result.Response != null)
        {
            _cohorts = result.Response.ToList();
        }
        _isLoading = false;
    }

    private void AddCohort()
    {
        // SaveCohort takes the create path only when this object's Id is Guid.Empty.
        _editingCohort = new PopulationCohortDto { IsActive = true };
        _showForm = true;
    }

    private void EditCohort(PopulationCohortDto item)
    {
        // The form edits a copy of this row object, so the table keeps the stored values until a
        // save reloads the list.
        _editingCohort = JsonSerializer.Deserialize<PopulationCohortDto>(JsonSerializer.Serialize(item));
        _showForm = true;
    }

    private void Cancel()
    {
        _showForm = false;
        _editingCohort = null!;
    }

    private async Task SaveCohort()
    {
        if (_editingCohort == null) return;

        OperationResult<PopulationCohortDto> result;
        // An empty Id marks a cohort not yet stored, so it is created; any other Id updates that
        // record.
        if (_editingCohort.Id == Guid.Empty)
        {
            result = await Service.CreateCohortAsync(_editingCohort);
        }
        else
        {
            result = await Service.UpdateCohortAsync(_editingCohort.Id, _editingCohort);
        }

        if (result.Valid)
        {
            Snackbar.Add(L["Saved"], Severity.Success);
            _showForm = false;
            // The reload pulls the saved values from the service.
            await Load();
        }
        else
        {
            // The form stays open on failure, so the entered values are not lost.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task DeleteCohort(Guid id)
    {
        // If the id is not in the list, the dialog gets a null name; declining ends the method
        // before any delete call.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, _cohorts.FirstOrDefault(x => x.Id == id)?.Name)) return;
        var result = await Service.DeleteCohortAsync(id);
        if (result.Valid)
        {
            Snackbar.Add(L["Deleted"], Severity.Success);
            await Load();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }
}
