/*
 * Code-behind for a routed, authorized Blazor page that lists medical services, searches them, and
 * runs an inline create/edit form and a delete confirmation dialog through
 * IMedicalServicesService. ShowNewServiceForm or EditService fills the form state, ClearForm
 * resets it, and SaveService uses _isEditing to choose between update and create. A successful
 * save or delete reloads the list through LoadData. Failures, including exceptions, appear as
 * localized snackbar messages and are not rethrown.
 */
using ValmeRex.Services;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.DTOs;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

/// <summary>
/// Manages the clinic's service catalog.
/// </summary>
[Authorize]
[Route("/services")]
public partial class Services
{
    [Inject]
    private CurrencyFormatter Money { get; set; } = null!;

    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = null!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    [Inject]
    private IMedicalServicesService MedicalServicesService { get; set; } = null!;

    private bool _isLoading = true;
    private string _searchTerm = string.Empty;
    private List<MedicalServiceDto> _services = new();
    private List<string> _categories = new();

    // Inline create/edit form state.
    private bool _isEditing;
    private int _formOpenCount;
    private bool _showForm;
    private MedicalServiceCreateUpdateDto _serviceForm = new() { IsActive = true };

    private bool _showDeleteDialog;
    private MedicalServiceDto? _serviceToDelete;

    protected override async Task OnInitializedAsync()
    {
        await LoadData();
    }

    private async Task LoadData()
    {
        _isLoading = true;
        try
        {
            var response = await MedicalServicesService.GetAllServicesAsync();
            if (response.Valid)
            {
                // An invalid response keeps the previously loaded list, and a valid response with
                // a null payload yields an empty list.
                _services = response.Response?.ToList() ?? new();
            }

            // Categories are fetched even when the service call was invalid. An exception from
            // either call skips the rest of the try block and shows one error.
            var categoriesResponse = await MedicalServicesService.GetServiceCategoriesAsync();
            _categories = categoriesResponse.ToList();
        }
        catch (Exception ex)
        {
            Snackbar.Add(L["FailedToLoadData", ex.Message], Severity.Error);
        }
        finally
        {
            _isLoading = false;
        }
    }

    private async Task OnServiceSearchChanged(string term)
    {
        _searchTerm = term;
        _isLoading = true;
        try
        {
            if (string.IsNullOrWhiteSpace(_searchTerm))
            {
                var response = await MedicalServicesService.GetAllServicesAsync();
                // Valid is not checked here, so any response with a null payload clears the
                // displayed list. An empty or whitespace term reloads the full catalog instead of
                // searching.
                _services = response.Response?.ToList() ?? new();
            }
            else
            {
                var response = await MedicalServicesService.SearchServicesAsync(_searchTerm);
                _services = response.Response?.ToList() ?? new();
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add(L["SearchFailed", ex.Message], Severity.Error);
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Autocomplete source for the category field. Blank input returns every known category;
    /// otherwise the match is a case-insensitive substring, so "lab" matches "Laboratory".
    /// </summary>
    private Task<IEnumerable<string>> SearchCategories(string value, CancellationToken token)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return Task.FromResult<IEnumerable<string>>(_categories.AsEnumerable());
        }
        return Task.FromResult(_categories.Where(c =>
            c.Contains(value, StringComparison.OrdinalIgnoreCase)));
    }

    private void ShowNewServiceForm()
    {
        // ClearForm sets _showForm to false, so the form must be reopened after it. The reset also
        // makes SaveService create rather than update.
        ClearForm();
        _showForm = true;
        _formOpenCount++;
    }

    private void EditService(MedicalServiceDto service)
    {
        _showForm = true;
        _isEditing = true;
        _formOpenCount++;
        // A fresh DTO is built, so edits typed into the form do not change the listed item until a
        // save succeeds and the list is reloaded.
        _serviceForm = new MedicalServiceCreateUpdateDto
        {
            Id = service.Id,
            Name = service.Name,
            Price = service.Price,
            Description = service.Description,
            Category = service.Category,
            Code = service.Code,
            DurationMinutes = service.DurationMinutes,
            IsActive = service.IsActive
        };
    }

    private void ClearForm()
    {
        _showForm = false;
        _isEditing = false;
        _serviceForm = new MedicalServiceCreateUpdateDto { IsActive = true };
    }

    private async Task SaveService()
    {
        try
        {
            OperationResult<MedicalServiceDto> response;
            if (_isEditing)
            {
                response = await MedicalServicesService.UpdateServiceAsync(_serviceForm);
            }
            else
            {
                response = await MedicalServicesService.CreateServiceAsync(_serviceForm);
            }

            if (response.Valid)
            {
                // The message is chosen before ClearForm resets _isEditing; reversing the two
                // calls would always report a creation.
                Snackbar.Add(_isEditing ? L["ServiceUpdatedSuccessfully"] : L["ServiceCreatedSuccessfully"], Severity.Success);
                ClearForm();
                // The list is reloaded from the service rather than patched locally, which also
                // refreshes categories.
                await LoadData();
            }
            else
            {
                // A failed result keeps the form open with its values, so the user can correct the
                // fields and save again.
                Snackbar.Add(response.GetErrorMessage() ?? L["OperationFailed"], Severity.Error);
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add(L["SaveFailed", ex.Message], Severity.Error);
        }
    }

    private void ConfirmDeleteService(MedicalServiceDto service)
    {
        _serviceToDelete = service;
        _showDeleteDialog = true;
    }

    private void CancelDelete()
    {
        _showDeleteDialog = false;
        _serviceToDelete = null;
    }

    private async Task ConfirmDelete()
    {
        try
        {
            // Confirming with nothing selected makes no call, but the finally block still closes
            // the dialog.
            if (_serviceToDelete != null)
            {
                var response = await MedicalServicesService.DeleteServiceAsync(_serviceToDelete.Id);
                if (response.Valid)
                {
                    Snackbar.Add(L["ServiceDeletedSuccessfully"], Severity.Success);
                    await LoadData();
                }
                else
                {
                    Snackbar.Add(response.GetErrorMessage() ?? L["FailedToDeleteService"], Severity.Error);
                }
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add(L["DeleteFailed", ex.Message], Severity.Error);
        }
        finally
        {
            // The dialog closes and the selection clears on success, failure or exception alike.
            _showDeleteDialog = false;
            _serviceToDelete = null;
        }
    }
}
