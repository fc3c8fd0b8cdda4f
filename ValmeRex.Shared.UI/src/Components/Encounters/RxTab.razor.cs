/*
 * Builds the prescription list of an encounter form: typing suggests up to ten medications, and
 * picking one runs an allergy and drug interaction check before the drug is appended to
 * Dto.Prescriptions. An allergy match or a matching interaction opens an override dialog.
 * Cancelling or giving a blank reason drops the drug, while a non-blank reason is written to the
 * audit log and the drug is added. A medication cache keyed by ID, filled when parameters are set
 * and on each add, supplies the names of drugs already prescribed to the check. The list can be
 * printed once the examination has an ID, or turned into an e-prescription and sent to the first
 * pharmacy returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Components.Encounters
{
    /// <summary>
    /// Prescription builder tab for New Encounter.
    /// </summary>
    public partial class RxTab : ComponentBase
    {
        [Inject] private IReportPrintService ReportPrintService { get; set; } = null!;
        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        [Inject] private IDialogService DialogService { get; set; } = null!;
        [Inject] private AppSessionState Session { get; set; } = null!;
        [Inject] private IAuditService AuditService { get; set; } = null!;
        [Inject] private IEPrescribingService EPrescribingService { get; set; } = null!;
        [Inject] private IDrugInteractionService DrugInteractionService { get; set; } = null!;
        [Inject] private IMedicationService MedicationService { get; set; } = null!;
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

        [Parameter] public ExaminationCreateUpdateDto Dto { get; set; } = new();
        [Parameter] public Guid PatientId { get; set; }
        [Parameter] public Guid? ExaminationId { get; set; }

        private string _rxSearch = string.Empty;
        private List<MedicationDto> _rxResults = new();
        /// <summary>
        /// Maps medication ID to its DTO. Prescriptions whose ID is not in here are left out of the
        /// names sent to the interaction check.
        /// </summary>
        private Dictionary<Guid, MedicationDto> _medicationCache = new();

        protected override async Task OnParametersSetAsync()
        {
            // Resolve Rx brand names from prescribed medication IDs for review display
            var medIds = Dto.Prescriptions.Where(p => p.MedicationId.HasValue).Select(p => p.MedicationId!.Value).Where(id => !_medicationCache.ContainsKey(id));
            foreach (var medId in medIds)
            {
                var result = await MedicationService.GetMedicationByIdAsync(medId);
                // Failed lookups are not cached, so they are tried again on the next parameter
                // set.
                if (result.Valid && result.Response != null)
                    _medicationCache[medId] = result.Response;
            }
        }

        private async Task OnRxSearchChanged(ChangeEventArgs e)
        {
            _rxSearch = e.Value?.ToString() ?? "";
            // With fewer than two characters, for example "a", the results are cleared and the
            // dropdown closed without calling the service.
            if (_rxSearch.Length < 2) { _rxResults.Clear(); _rxOpen = false; return; }
            var result = await MedicationService.SearchMedicationsAsync(_rxSearch);
            // An invalid or null response yields an empty list; otherwise only the first ten
            // results, in service order, are kept.
            _rxResults = result.Valid ? result.Response?.Take(10).ToList() ?? new() : new();
            _rxOpen = _rxResults.Count > 0;
            StateHasChanged();
        }

        private async Task TryAddMedication(MedicationDto med)
        {
            // Search text and dropdown are reset before the check, so they stay cleared even if
            // the user then cancels an override.
            _rxSearch = string.Empty;
            _rxResults.Clear();
            _rxOpen = false;

            // IC-01: Allergy + interaction check before adding to prescription
            var existingNames = Dto.Prescriptions
                .Where(p => p.MedicationId.HasValue && _medicationCache.ContainsKey(p.MedicationId!.Value))
                .Select(p => _medicationCache[p.MedicationId!.Value].Name ?? "");
            // The new drug's name comes first, followed by the cached names of existing
            // prescriptions; null names become empty strings.
            var allNames = new[] { med.Name ?? "" }
                .Concat(existingNames)
                .ToList();

            var interactionResult = await DrugInteractionService.CheckInteractionsAsync(PatientId, allNames);
            // A failed check still adds the drug, after a warning.
            if (!interactionResult.Valid)
                Snackbar.Add(L["AllergyCheckUnavailable"], MudBlazor.Severity.Warning);

            // Hard-stop: patient allergy match — requires override with reason
            var alert = interactionResult.Valid ? interactionResult.Response?.AllergyAlerts
                .FirstOrDefault(a => string.Equals(a.DrugName, (med.Name ?? "").Trim(), StringComparison.OrdinalIgnoreCase)) : null;
            // DrugName is compared case-insensitively with the trimmed new name, so "Aspirin "
            // matches an alert for "aspirin".
            if (alert != null)
            {
                var reason = await ShowAllergyOverrideDialog(med.Name ?? "", alert);
                if (string.IsNullOrWhiteSpace(reason)) return; // User cancelled

                // When no user is in session, the audit entry is recorded under the name
                // "Unknown".
                await AuditService.LogAsync(
                    Session.CurrentUser?.Id, Session.CurrentUser?.DisplayName ?? "Unknown",
                    "Update", "Prescription",
                    PatientId,
                    $"Allergy override: prescribed {med.Name} despite {alert.AllergenName} allergy. Reason: {reason}",
                    null, reason);
            }

            // Warning: drug-drug interaction with existing prescriptions
            var newName = (med.Name ?? "").Trim();
            // Of the interactions whose CheckedDrugName matches, only the highest severity is
            // shown. A drug with both an allergy alert and an interaction goes through two dialogs
            // in turn, and each needs its own reason.
            var interaction = interactionResult.Valid ? interactionResult.Response?.Interactions
                .Where(i => string.Equals(i.CheckedDrugName, newName, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(i => i.Severity)
                .FirstOrDefault() : null;
            if (interaction != null)
            {
                var otherDrug = interaction.OtherDrugName;
                var reason = await ShowInteractionOverrideDialog(newName, otherDrug ?? "", interaction);
                if (string.IsNullOrWhiteSpace(reason)) return; // User cancelled

                await AuditService.LogAsync(
                    Session.CurrentUser?.Id, Session.CurrentUser?.DisplayName ?? "Unknown",
                    "Update", "Prescription",
                    PatientId,
                    $"Interaction override: prescribed {newName} with {otherDrug} ({interaction.Severity}). Reason: {reason}",
                    null, reason);
            }

            // The new prescription defaults to a 7-day duration. Caching the DTO right after lets
            // later checks include this drug's name.
            var rx = new PrescriptionCreateDto { MedicationId = med.Id, Duration = 7 };
            Dto.Prescriptions.Add(rx);
            _medicationCache[med.Id] = med;
        }

        private async Task<string?> ShowInteractionOverrideDialog(string drugName, string otherDrug, DrugInteractionDto interaction)
        {
            var parameters = new DialogParameters
            {
                ["Title"] = L["EncInteractionTitle"].Value,
                ["Body"] = string.Format(L["EncInteractionBody"], drugName, otherDrug, interaction.Description),
                ["Severity"] = interaction.Severity.ToString(),
                ["SeverityText"] = L[interaction.Severity.ToString()].Value
            };
            var result = await DialogService.ShowAsync<AllergyOverrideDialog>(L["EncInteractionTitle"], parameters);
            var dialogResult = await result.Result;
            // Returns the dialog data only when a result exists and was not cancelled; non-string
            // data also becomes null, which the caller treats as a cancel.
            return dialogResult is { Canceled: false } ? dialogResult.Data as string : null;
        }

        private async Task<string?> ShowAllergyOverrideDialog(string drugName, AllergyAlertDto alert)
        {
            var parameters = new DialogParameters
            {
                ["DrugName"] = drugName,
                ["AllergenName"] = alert.AllergenName,
                ["Reaction"] = alert.Reaction ?? "",
                ["Severity"] = alert.Severity,
            };
            var result = await DialogService.ShowAsync<AllergyOverrideDialog>(L["EncAllergyConflictTitle"], parameters);
            var output = await result.Result;
            // A cancelled dialog returns null, and TryAddMedication treats null or a blank reason
            // the same way.
            if (output.Canceled) return null;
            return output.Data as string;
        }

        private async Task PrintPrescription()
        {
            if (!Dto.Prescriptions.Any()) { Snackbar.Add(L["EncNoRx"], MudBlazor.Severity.Info); return; }
            // The pattern rejects both a null ID and Guid.Empty, so an encounter that has not been
            // saved cannot be printed.
            if (ExaminationId is not { } examId || examId == Guid.Empty)
            {
                Snackbar.Add(L["EncSaveToPrintRx"], MudBlazor.Severity.Info);
                return;
            }
            try
            {
                var result = await ReportPrintService.PrintAsync("Prescription", examId);
                // Shows the first server error, or the localized print failure text when none is
                // given; thrown exceptions are caught and shown the same way instead of
                // propagating.
                if (!result.Valid) Snackbar.Add(L.ServerMessage(result.Errors?.FirstOrDefault() ?? L["PrintFailed"]), MudBlazor.Severity.Error);
            }
            catch (Exception ex) { Snackbar.Add(L.ServerMessage(ex.Message), MudBlazor.Severity.Error); }
        }

        private async Task SendToPharmacyAsync()
        {
            // Returns silently, with no message, when there is no patient or no prescription.
            if (PatientId == Guid.Empty || !Dto.Prescriptions.Any()) return;
            var phResult = await EPrescribingService.GetPharmaciesAsync();
            if (!phResult.Valid || phResult.Response == null || !phResult.Response.Any())
            { Snackbar.Add(L["EncNoPharmacyConfigured"], MudBlazor.Severity.Warning); return; }
            // The first pharmacy in the returned order is used; the user is not asked to choose.
            var pharmacy = phResult.Response.First();
            // Prescriptions without a medication ID are dropped from the items, and their notes
            // become the item instructions.
            var ePresc = new EPrescriptionDto
            {
                PatientId = PatientId,
                ExaminationId = ExaminationId,
                PrescribedByEmployeeId = Session.CurrentUser?.EmployeeId,
                Items = Dto.Prescriptions
                    .Where(p => p.MedicationId.HasValue)
                    .Select(p => new EPrescriptionItemDto
                    {
                        MedicationId = p.MedicationId!.Value,
                        DurationDays = p.Duration,
                        Instructions = p.Notes
                    }).ToList()
            };
            // Sending is a two-step process: the e-prescription is created first, and its returned
            // ID is what gets sent, so a failed create stops before anything reaches a pharmacy.
            var createResult = await EPrescribingService.CreatePrescriptionAsync(ePresc);
            if (!createResult.Valid || createResult.Response == null)
            { Snackbar.Add(createResult.GetErrorMessage(), MudBlazor.Severity.Error); return; }
            var sendResult = await EPrescribingService.SendToPharmacyAsync(createResult.Response.Id, pharmacy.Id);
            Snackbar.Add(sendResult.Valid ? L["EncSentToPharmacy"] : sendResult.GetErrorMessage(), sendResult.Valid ? MudBlazor.Severity.Success : MudBlazor.Severity.Error);
        }

        /// <summary>
        /// Removes by reference. The medication stays in the cache, so a later re-add needs no
        /// lookup.
        /// </summary>
        private void RemoveRx(PrescriptionCreateDto rx) => Dto.Prescriptions.Remove(rx);
        private bool _rxOpen;
        /// <summary>
        /// The flag is cleared 150 ms later on a continuation, so the re-render is requested
        /// through InvokeAsync rather than by calling StateHasChanged directly.
        /// </summary>
        private void CloseRxDropdown() => Task.Delay(150).ContinueWith(_ => { _rxOpen = false; InvokeAsync(StateHasChanged); });
    }
}
