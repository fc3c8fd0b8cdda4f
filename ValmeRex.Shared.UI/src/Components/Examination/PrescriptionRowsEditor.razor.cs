/*
 * Edits a parent-owned list of prescription rows in place, raising Changed after removals,
 * completions and template expansions, and choosing which row gets focus through
 * RowToFocusChanged. GetOrAddBlank keeps one trailing row without a medication ready for the next
 * entry. Applying a template replaces one row with the template's items. Before that, it drops
 * items that have no medication name. When a patient is set, it checks the remaining items against
 * that patient's allergies through the drug interaction service and asks the user which items to
 * keep.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Examination;

public partial class PrescriptionRowsEditor
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private IDrugInteractionService DrugInteractions { get; set; } = null!;

    [Parameter, EditorRequired] public List<PrescriptionCreateDto> Prescriptions { get; set; } = new();
    [Parameter] public IReadOnlyList<PrescriptionTemplateDto> Templates { get; set; } = Array.Empty<PrescriptionTemplateDto>();
    [Parameter] public Guid? PatientId { get; set; }
    [Parameter] public PrescriptionCreateDto? RowToFocus { get; set; }
    [Parameter] public EventCallback<PrescriptionCreateDto?> RowToFocusChanged { get; set; }
    [Parameter] public EventCallback Changed { get; set; }

    /// <summary>
    /// Lets only one CheckInteractionsAsync call from this component run at a time.
    /// </summary>
    private readonly SemaphoreSlim _dataGate = new(1, 1);

    public static PrescriptionCreateDto GetOrAddBlank(List<PrescriptionCreateDto> prescriptions)
    {
        var last = prescriptions.LastOrDefault();
        // Reuses the last row when it has no medication yet, so repeated calls never stack several
        // blanks; an empty list gets a new blank.
        if (last is { MedicationId: null }) return last;

        // New rows start with a Duration of 7.
        var blank = new PrescriptionCreateDto { Duration = 7 };
        prescriptions.Add(blank);
        return blank;
    }

    private async Task RemoveAsync(PrescriptionCreateDto prescription)
    {
        Prescriptions.Remove(prescription);
        await Changed.InvokeAsync();
    }

    private async Task CompleteAsync(PrescriptionCreateDto prescription)
    {
        // A row without a medication keeps focus instead of moving on, and Changed is not raised.
        if (prescription.MedicationId is null)
        {
            await RowToFocusChanged.InvokeAsync(prescription);
            return;
        }

        var next = Prescriptions.IndexOf(prescription) + 1;
        // Focus moves to the following row; from the last row the trailing blank is reused or
        // appended. With 3 rows, completing index 2 gives next = 3, so GetOrAddBlank runs.
        await RowToFocusChanged.InvokeAsync(next < Prescriptions.Count ? Prescriptions[next] : GetOrAddBlank(Prescriptions));
        await Changed.InvokeAsync();
    }

    private async Task ApplyTemplateAsync(PrescriptionCreateDto row, PrescriptionTemplateDto template)
    {
        var available = template.Items.Where(i => i.MedicationName != null).ToList();
        var unavailable = template.Items.Count - available.Count;

        var items = await LeaveOutAllergiesAsync(available);
        // null means the user cancelled the allergy dialog, and an empty list means nothing was
        // left to add; either way the row stays unchanged and keeps focus.
        if (items == null || items.Count == 0)
        {
            // The unavailable-medications warning is not shown when the user cancelled.
            if (unavailable > 0 && items != null)
                Snackbar.Add(string.Format(L["TemplateMedicationsUnavailable"], unavailable), Severity.Warning);
            await RowToFocusChanged.InvokeAsync(row);
            return;
        }

        if (unavailable > 0)
            Snackbar.Add(string.Format(L["TemplateMedicationsUnavailable"], unavailable), Severity.Warning);

        var index = Prescriptions.IndexOf(row);
        // If the row has left the list, nothing is inserted and Changed is not raised.
        if (index < 0) return;

        Prescriptions.RemoveAt(index);
        // Replaces the row with one new row per item at the same position. A row at index 1 and a
        // 3-item template give rows 1 to 3, and later rows shift down by two.
        Prescriptions.InsertRange(index, items.Select(item => new PrescriptionCreateDto
        {
            MedicationId = item.MedicationId,
            MedicationUsageId = item.MedicationUsageId,
            Duration = item.Duration,
            Notes = item.Notes
        }));

        // Focus goes to a blank row after the inserted ones.
        await RowToFocusChanged.InvokeAsync(GetOrAddBlank(Prescriptions));
        await Changed.InvokeAsync();
    }

    private async Task<List<PrescriptionTemplateItemDto>?> LeaveOutAllergiesAsync(List<PrescriptionTemplateItemDto> items)
    {
        // Without a patient, or with no items, the list passes through unchecked.
        if (PatientId is not Guid patientId || items.Count == 0) return items;

        List<AllergyAlertDto> alerts;
        try
        {
            await _dataGate.WaitAsync();
            try
            {
                var result = await DrugInteractions.CheckInteractionsAsync(patientId, items.Select(i => i.MedicationName!).ToList());
                if (!result.Valid) throw new InvalidOperationException(result.GetErrorMessage());
                alerts = result.Response?.AllergyAlerts ?? new List<AllergyAlertDto>();
            }
            finally
            {
                _dataGate.Release();
            }
        }
        catch (Exception)
        {
            // Any failure, including an invalid result, keeps all items and shows a warning
            // instead of blocking the template.
            Snackbar.Add(L["AllergyCheckUnavailable"], Severity.Warning);
            return items;
        }

        if (alerts.Count == 0) return items;

        // Builds a deduplicated list of "drug (allergen)" entries, joined with an Arabic comma,
        // for the dialog body.
        var drugs = string.Join("، ", alerts.Select(a => a.DrugName + " (" + a.AllergenName + ")").Distinct());
        var choice = await DialogService.ShowMessageBoxAsync(
            L["TemplateAllergyTitle"],
            string.Format(L["TemplateAllergyBody"], drugs),
            L["TemplateAllergySkip"],
            L["TemplateAllergyAddAll"],
            L["Cancel"]);

        // The skip answer drops items whose name matches an alert's drug name, ignoring case. The
        // add-all answer keeps every item. Cancel returns null so the caller aborts.
        return choice switch
        {
            true => items.Where(i => !alerts.Any(a => string.Equals(a.DrugName, i.MedicationName, StringComparison.OrdinalIgnoreCase))).ToList(),
            false => items,
            null => null
        };
    }
}
