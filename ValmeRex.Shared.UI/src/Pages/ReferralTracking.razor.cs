/*
 * Code-behind for a page that lists and edits one patient's referral records. A patient chosen
 * from the search populates `_selectedPatient`, which drives `LoadData` into `_items`. `OpenNew`
 * and `OpenEdit` fill `_form` and open the dialog. `Save` and `Delete` call the referral service
 * and then reload the list. Loading and creating both dereference `_selectedPatient`, so they must
 * only run after a patient is selected.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

public partial class ReferralTracking
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IPatientService PatientService { get; set; } = null!;
    [Inject] private IReferralTrackingService ReferralService { get; set; } = null!;

    private List<ReferralRecordDto> _items = [];
    private PatientDto? _selectedPatient;
    private ReferralRecordCreateUpdateDto _form = new();
    private bool _loading;
    private bool _dialogVisible;

    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken ct)
    {
        // A null search term is sent as an empty string, and a failed search shows no suggestions
        // instead of an error.
        var result = await PatientService.SearchPatientsAsync(value ?? "", ct);
        return result.Valid ? result.Response : [];
    }

    private async Task OnPatientSelected(PatientDto? patient)
    {
        _selectedPatient = patient;
        // The previous patient's referrals are cleared first, so clearing the selection leaves an
        // empty list.
        _items.Clear();
        if (patient is not null)
        {
            await LoadData();
        }
    }

    private async Task LoadData()
    {
        _loading = true;
        var result = await ReferralService.GetByPatientAsync(_selectedPatient!.Id);
        // A failed load keeps the previous list and shows the error.
        if (result.Valid) _items = result.Response!.ToList();
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        _loading = false;
    }

    /// <summary>
    /// Sent and Acknowledged share the Info tone, and any status not listed here falls back to
    /// Warning.
    /// </summary>
    private static StatusTone GetReferralTone(ValmeRex.Data.Models.ReferralStatus status) =>
        status switch
        {
            ValmeRex.Data.Models.ReferralStatus.Completed => StatusTone.Success,
            ValmeRex.Data.Models.ReferralStatus.Cancelled => StatusTone.Danger,
            ValmeRex.Data.Models.ReferralStatus.Sent => StatusTone.Info,
            ValmeRex.Data.Models.ReferralStatus.Acknowledged => StatusTone.Info,
            ValmeRex.Data.Models.ReferralStatus.Draft => StatusTone.Brand,
            _ => StatusTone.Warning
        };

    private void OpenNew()
    {
        // A new form has no Id and its date defaults to today.
        _form = new ReferralRecordCreateUpdateDto { PatientId = _selectedPatient!.Id, ReferralDate = DateTime.Today };
        _dialogVisible = true;
    }

    private void OpenEdit(ReferralRecordDto d)
    {
        // Fields are copied into a fresh form, so dialog edits don't change the listed record
        // until saved and reloaded.
        _form = new ReferralRecordCreateUpdateDto
        {
            Id = d.Id,
            PatientId = d.PatientId,
            ReferralDate = d.ReferralDate,
            Direction = d.Direction,
            ReferredToProvider = d.ReferredToProvider,
            ReferredToSpecialty = d.ReferredToSpecialty,
            Reason = d.Reason,
            Status = d.Status
        };
        _dialogVisible = true;
    }

    private async Task Save()
    {
        var result = await ReferralService.CreateOrUpdateAsync(_form);
        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            _dialogVisible = false;
            await LoadData();
        }
        else
        {
            // On failure the dialog stays open with the form intact, so the entry can be corrected
            // and resubmitted.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task Delete(Guid id)
    {
        // Declining the confirmation sends nothing to the service.
        if (!await DialogService.ConfirmDeleteAsync(L)) return;
        var result = await ReferralService.DeleteAsync(id);
        if (result.Valid) { Snackbar.Add(L["DeletedSuccessfully"], Severity.Success); await LoadData(); }
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }
}
