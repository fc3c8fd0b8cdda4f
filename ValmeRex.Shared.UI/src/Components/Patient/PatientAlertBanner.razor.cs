using ValmeRex.Services.DTOs;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace ValmeRex.Shared.UI.Components.Patient;

/// <summary>
/// The persistent alert strip: the patient's allergy flags, the active clinical
/// alerts and minor-with-guardian. Self-fetches per patient; parents call
/// <see cref="RefreshAsync"/> after a write that changes risk data.
/// Hidden when there is nothing to show.
/// See ValmeRex.Shared.UI/Components/Patient/PatientAlertBanner.razor for markup.
/// </summary>
public partial class PatientAlertBanner : ComponentBase
{
    private const string AlertIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><g><path d=\"M12 5.99 19.53 19H4.47L12 5.99M12 2 1 21h22L12 2z\"/><polygon points=\"13,16 11,16 11,18 13,18\"/><polygon points=\"13,10 11,10 11,15 13,15\"/></g></g></g>";

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private CircuitDataGate Gate { get; set; } = null!;
    [Inject] private ValmeRex.Services.Interfaces.IPatientMedicalHistoryService MedicalHistory { get; set; } = null!;

    [Parameter][EditorRequired] public Guid PatientId { get; set; }

    private List<PatientAlertDto> _alerts = new();
    /// <summary>
    /// This starts as Guid.Empty, so a PatientId of Guid.Empty matches it and triggers no fetch.
    /// </summary>
    private Guid _loadedFor;

    protected override async Task OnParametersSetAsync()
    {
        // Fetch only when the patient changes. Other parameter updates from the parent don't
        // re-query.
        if (PatientId == _loadedFor) return;
        // This is set before the await, so a parameter update during the fetch can't start a
        // second load for the same patient.
        _loadedFor = PatientId;
        await RefreshAsync();
    }

    /// <summary>Re-fetches the alert strip — called by the parent when a
    /// write reports risk data changed.</summary>
    public async Task RefreshAsync()
    {
        try
        {
            var result = await Gate.RunAsync(() => MedicalHistory.GetAlertsAsync(PatientId));
            // An invalid result or a null response empties the list. That hides the strip instead
            // of leaving the previous patient's alerts showing.
            _alerts = result.Valid ? result.Response ?? new() : new();
        }
        catch (Exception)
        {
            // Any failure also hides the strip, and the exception is not rethrown.
            _alerts = new();
        }
        // Parents call this directly, outside a lifecycle method, so nothing else would trigger a
        // re-render.
        StateHasChanged();
    }

    /// <summary>Plain text for the chip (the critical styling covers the urgency).</summary>
    private string Label(PatientAlertDto alert) => alert.Kind switch
    {
        PatientAlertKind.Allergy => string.Format(L["AlertAllergy"], alert.Detail ?? L["Unknown"]),
        PatientAlertKind.MedicalCondition => L.Lookup(alert.Detail),
        // Detail is the gestation week.
        PatientAlertKind.Pregnancy when alert.Detail != null => string.Format(L["AlertPregnancyWeeks"], alert.Detail),
        // Detail is the guardian name.
        PatientAlertKind.MinorWithGuardian when alert.Detail != null => string.Format(L["AlertMinorWithGuardian"], alert.Detail),
        _ => alert.Detail != null ? $"{L[$"Alert_{alert.Kind}"]} ({alert.Detail})" : L[$"Alert_{alert.Kind}"]
    };
}
