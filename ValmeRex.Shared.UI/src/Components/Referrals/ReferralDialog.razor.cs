/*
 * Backs a MudBlazor dialog that edits one referral in a working ReferralDto. OnInitialized chooses
 * that model, and two search callbacks serve the patient and specialty lookups. CanSave gates
 * Save. Save copies any picked patient's id into the model, then closes with the model as the Ok
 * result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Referrals;

/// <summary>
/// A referral's fields, new (no Referral given) or as loaded; closes with the edited ReferralDto
/// for the page to create or update. ReadOnly shows them for viewing.
/// </summary>
public partial class ReferralDialog
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IPatientService PatientService { get; set; } = null!;
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter] public ReferralDto? Referral { get; set; }
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public List<string> Specialties { get; set; } = new();

    /// <summary>
    /// When a Referral is passed in, _model is that same instance, so edits change the caller's
    /// object directly, even if the dialog is later cancelled.
    /// </summary>
    private ReferralDto _model = new();
    private PatientDto? _patient;

    /// <summary>
    /// A new referral needs a picked patient, while an existing one may keep its PatientId. Reason
    /// must also be non-blank, so a Reason of "  " blocks saving.
    /// </summary>
    private bool CanSave => (Referral is not null || _patient is not null) && !string.IsNullOrWhiteSpace(_model.Reason);

    private DateTime? ReferralDate
    {
        get => _model.ReferralDate;
        // Clearing the date picker (null) resets the date to today instead of leaving it empty.
        set => _model.ReferralDate = value ?? DateTime.Today;
    }

    protected override void OnInitialized()
    {
        // A new referral defaults to the Outgoing direction and Routine priority, stored as the
        // enum names as strings, and is dated today.
        _model = Referral ?? new ReferralDto
        {
            Direction = nameof(ReferralDirection.Outgoing),
            Priority = nameof(ReferralPriority.Routine),
            ReferralDate = DateTime.Today,
        };
    }

    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken cancellationToken)
    {
        // A blank query returns an empty list without calling the service.
        if (string.IsNullOrWhiteSpace(value)) return [];
        var result = await PatientService.SearchPatientsAsync(value, cancellationToken);
        // A failed search also yields an empty list, so the lookup shows no matches rather than an
        // error.
        return result.Valid ? result.Response : [];
    }

    /// <summary>
    /// Filters the Specialties list in memory. A blank query returns every entry; otherwise it does
    /// a case-insensitive substring match, so "card" finds "Cardiology".
    /// </summary>
    private Task<IEnumerable<string>> SearchSpecialties(string value, CancellationToken cancellationToken) =>
        Task.FromResult(Specialties.Where(s => string.IsNullOrWhiteSpace(value) || s.Contains(value, StringComparison.CurrentCultureIgnoreCase)));

    private void Save()
    {
        if (!CanSave) return;
        // Only a picked patient overwrites PatientId; editing without picking one keeps the loaded
        // id.
        if (_patient is not null) _model.PatientId = _patient.Id;
        MudDialog.Close(DialogResult.Ok(_model));
    }

    private void Cancel() => MudDialog.Cancel();
}
