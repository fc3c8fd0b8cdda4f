/*
 * Code-behind for a Blazor page with four separate report panels: a prescription for one
 * examination, bookings for one day, statistics for one month, and one patient's visit history.
 * Each panel keeps its own selection and the last report it fetched in fields. A Generate method
 * loads the report from IReportService and stores it, and shows failures as snackbar messages
 * instead of throwing them. Print methods navigate to print routes built from the current
 * selection. Download methods get file bytes from the render or export service, encode them as
 * base64 and pass them to the JavaScript function "downloadFile". The prescription panel needs
 * this order: select a patient, let the examinations load (the first is selected automatically),
 * then generate.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using ValmeRex.Data;
using ValmeRex.Services;
using ValmeRex.Shared.UI;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Pages.Documents
{
    /// <summary>
    /// Reports module component — hosts generate-prescription, daily booking,
    /// monthly stats and patient history sub-panels.
    /// </summary>
    
    
    public partial class Reports
    {
        // Prescription
        private PatientDto? _selectedPatient;
        /// <summary>
        /// Drives generating, printing and downloading the prescription; it is reset to null when
        /// the patient changes and then set to the first loaded examination.
        /// </summary>
        private Guid? _selectedExaminationId;
        /// <summary>
        /// Replaced as a whole after each load, never appended to, and cleared when the patient
        /// changes.
        /// </summary>
        private List<ExaminationDto> _patientExaminations = new();
        private PrescriptionReportDto? _prescriptionReport;
        [Inject] private NavigationManager Navigation { get; set; } = null!;
        [Inject] private HostMode HostMode { get; set; } = null!;
        [Inject] private IReportRenderService ReportRenderService { get; set; } = null!;
        [Inject] private IReportExportService ReportExportService { get; set; } = null!;
        /// <summary>
        /// Compared without regard to case: "pdf" and "html" are rendered by ReportRenderService,
        /// and any other value falls back to exporting _prescriptionReport with
        /// ReportExportService.
        /// </summary>
        private string _exportFormat = "pdf";

        // Daily Bookings
        private DateTime? _selectedDate = DateTime.Today;
        private DailyBookingReportDto? _dailyBookingReport;

        // Monthly Stats
        private int _selectedYear = DateTime.Now.Year;
        private int _selectedMonth = DateTime.Now.Month;
        private MonthlyStatsReportDto? _monthlyStatsReport;

        // Patient History
        private PatientDto? _selectedPatientForHistory;
        private PatientVisitSummaryDto? _patientVisitSummary;

        // ---- Prescription Report Methods ----

        [Inject]
        private IStringLocalizer<AppStrings> L { get; set; } = null!;

        [Inject]
        private ISnackbar Snackbar { get; set; } = null!;

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = null!;

        [Inject]
        private IExaminationService ExaminationService { get; set; } = null!;

        [Inject]
        private IBookingService BookingService { get; set; } = null!;

        [Inject]
        private IPatientService PatientService { get; set; } = null!;

        [Inject]
        private IReportService ReportService { get; set; } = null!;

        /// <summary>
        /// An empty or whitespace term returns the first 20 of all patients; otherwise the full
        /// search result is returned. A null Response becomes an empty sequence, so the caller
        /// never receives null.
        /// </summary>
        private async Task<IEnumerable<PatientDto>> SearchPatients(string? searchTerm, CancellationToken token)
        {
            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                var result = await PatientService.GetAllPatientsAsync(token);
                return result.Response?.Take(20) ?? Enumerable.Empty<PatientDto>();
            }
            var response = await PatientService.SearchPatientsAsync(searchTerm, token);
            return response.Response ?? Enumerable.Empty<PatientDto>();
        }

        /// <summary>
        /// Clears the previous patient's examinations, selected id and report before loading, so
        /// stale data is not shown even if the load fails; a null patient only clears them.
        /// </summary>
        private async Task OnPatientSelected(PatientDto? patient)
        {
            _selectedPatient = patient;
            _patientExaminations.Clear();
            _selectedExaminationId = null;
            _prescriptionReport = null;

            if (patient != null)
            {
                await LoadPatientExaminations();
            }
        }

        private async Task LoadPatientExaminations()
        {
            if (_selectedPatient == null) return;

            try
            {
                var result = await ExaminationService.GetExaminationsByPatientAsync(_selectedPatient.Id);
                // A null Response gives an empty list, so FirstOrDefault yields a null id and the
                // generate method returns early.
                _patientExaminations = (result.Response ?? Enumerable.Empty<ExaminationDto>()).ToList();
                // Auto-select the first examination in the list
                _selectedExaminationId = _patientExaminations.FirstOrDefault()?.Id;
            }
            catch (Exception ex)
            {
                // On failure the list stays empty and the id stays null, as OnPatientSelected left
                // them.
                Snackbar.Add(L["FailedToLoadExaminations", ex.Message], Severity.Error);
            }
        }

        private async Task GeneratePrescriptionReport()
        {
            if (!_selectedExaminationId.HasValue)
                return;

            try
            {
                // A null report is not treated as an error: it is stored and reported as a
                // warning.
                var report = await ReportService.GetPrescriptionReportAsync(_selectedExaminationId.Value);
                _prescriptionReport = report;

                if (_prescriptionReport == null)
                {
                    Snackbar.Add(L["NoPrescriptionDataFound"], Severity.Warning);
                }
            }
            catch (Exception ex)
            {
                Snackbar.Add(L["FailedToGeneratePrescriptionReport", ex.Message], Severity.Error);
            }
        }

        // ---- Other Report Methods ----

        private async Task GenerateDailyBookingReport()
        {
            if (!_selectedDate.HasValue)
                return;

            try
            {
                // Unlike the prescription report, a null result raises no warning here. In every
                // generate method an exception leaves the previous report in its field.
                var report = await ReportService.GetDailyBookingReportAsync(_selectedDate.Value);
                _dailyBookingReport = report;

            }
            catch (Exception ex)
            {
                Snackbar.Add(L["FailedToGenerateDailyBookingReport", ex.Message], Severity.Error);
            }
        }

        private async Task GenerateMonthlyStatsReport()
        {
            // No guard is needed because year and month are always set integers.
            try
            {
                var report = await ReportService.GetMonthlyStatsReportAsync(_selectedYear, _selectedMonth);
                _monthlyStatsReport = report;

            }
            catch (Exception ex)
            {
                Snackbar.Add(L["FailedToGenerateMonthlyStatisticsReport", ex.Message], Severity.Error);
            }
        }

        private async Task GeneratePatientHistoryReport()
        {
            if (_selectedPatientForHistory == null)
                return;

            try
            {
                var report = await ReportService.GetPatientVisitSummaryAsync(_selectedPatientForHistory.Id);
                _patientVisitSummary = report;

                if (_patientVisitSummary == null)
                {
                    Snackbar.Add(L["PatientNotFound"], Severity.Warning);
                }
            }
            catch (Exception ex)
            {
                Snackbar.Add(L["FailedToGeneratePatientHistoryReport", ex.Message], Severity.Error);
            }
        }

        // ---- Print & Download Methods ----

        private void PrintPrescriptionReport()
        {
            if (!_selectedExaminationId.HasValue)
                return;
            // Uses only the examination id, so printing works even if no report has been
            // generated.
            Navigation.NavigateTo($"/print/Prescription/{_selectedExaminationId.Value}");
        }

        private void PrintDailyBookingReport()
        {
            if (!_selectedDate.HasValue) return;
            // Report types with parameters use the "/rprint" route with query values, while
            // single-entity reports use "/print" with the id in the path. The invariant
            // "yyyy-MM-dd" format keeps the value independent of the user's culture, so 5 January
            // becomes "-01-05" after the year.
            Navigation.NavigateTo("/rprint/DailyBookings?date=" + _selectedDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        }

        private void PrintMonthlyStatsReport()
        {
            Navigation.NavigateTo($"/rprint/MonthlyStats?year={_selectedYear}&month={_selectedMonth}");
        }

        private void PrintPatientHistoryReport()
        {
            if (_selectedPatientForHistory == null) return;
            Navigation.NavigateTo($"/print/PatientVisitSummary/{_selectedPatientForHistory.Id}");
        }

        private async Task DownloadPrescriptionReport()
        {
            if (!_selectedExaminationId.HasValue)
                return;

            try
            {
                // Both server-rendered formats go through one call, with the format string passed
                // through unchanged.
                if (string.Equals(_exportFormat, "pdf", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(_exportFormat, "html", StringComparison.OrdinalIgnoreCase))
                {
                    var rendered = await ReportRenderService.RenderPrescriptionAsync(_selectedExaminationId.Value, _exportFormat);
                    if (!rendered.Valid || rendered.Response == null)
                    {
                        // Shows the render result's first error message, or the generic localized
                        // message with an empty argument if there is none.
                        Snackbar.Add(rendered.Errors.FirstOrDefault() ?? L["FailedToExportReport", ""], Severity.Error);
                        return;
                    }
                    var export = rendered.Response;
                    // The JavaScript function receives the file name, content type and the content
                    // as a base64 string.
                    var b64 = Convert.ToBase64String(export.Data);
                    await JSRuntime.InvokeVoidAsync("downloadFile", export.FileName, export.ContentType, b64);
                    Snackbar.Add(L["ReportDownloaded", export.FileName], Severity.Success);
                    return;
                }

                // The fallback export works from the already generated DTO, so without one it
                // returns silently; this export call is synchronous.
                if (_prescriptionReport == null) return;
                var result = ReportExportService.ExportPrescriptionReport(_prescriptionReport);
                var base64 = Convert.ToBase64String(result.Data);
                await JSRuntime.InvokeVoidAsync("downloadFile", result.FileName, result.ContentType, base64);
                Snackbar.Add(L["ReportDownloaded", result.FileName], Severity.Success);
            }
            catch (Exception ex)
            {
                Snackbar.Add(L["FailedToExportReport", ex.Message], Severity.Error);
            }
        }

        private async Task DownloadPrescriptionPdf()
        {
            // The overwrite persists, so later calls to DownloadPrescriptionReport also use PDF
            // until _exportFormat changes.
            _exportFormat = "pdf";
            await DownloadPrescriptionReport();
        }

        private void OpenPrescriptionDesigner()
        {
            Navigation.NavigateTo("/admin/report-designer");
        }

        private async Task DownloadDailyBookingReport()
        {
            // Requires a generated report even though the file is rendered from the date alone,
            // which ties the download to the report on screen.
            if (_dailyBookingReport == null || !_selectedDate.HasValue) return;

            var parameters = new Dictionary<string, string>
            {
                ["date"] = _selectedDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            };
            await DownloadParametricPdfAsync("DailyBookings", parameters);
        }

        private async Task DownloadMonthlyStatsReport()
        {
            // The file is rendered from _selectedYear and _selectedMonth, not from the stored
            // report's contents.
            if (_monthlyStatsReport == null) return;

            var parameters = new Dictionary<string, string>
            {
                ["year"] = _selectedYear.ToString(),
                ["month"] = _selectedMonth.ToString()
            };
            await DownloadParametricPdfAsync("MonthlyStats", parameters);
        }

        private async Task DownloadPatientHistoryReport()
        {
            // Both the stored summary and the selected patient must be present; the patient id
            // alone selects what is rendered.
            if (_patientVisitSummary == null || _selectedPatientForHistory == null) return;

            try
            {
                // Renders by report name and entity id as PDF, separately from the data in
                // _patientVisitSummary.
                var result = await ReportRenderService.RenderAsync(
                    "PatientVisitSummary",
                    _selectedPatientForHistory.Id,
                    "pdf");

                if (!result.Valid || result.Response == null)
                {
                    Snackbar.Add(result.Errors.FirstOrDefault() ?? L["FailedToExportReport", ""], Severity.Error);
                    return;
                }

                var export = result.Response;
                var base64 = Convert.ToBase64String(export.Data);
                await JSRuntime.InvokeVoidAsync("downloadFile", export.FileName, export.ContentType, base64);
                Snackbar.Add(L["ReportDownloaded", export.FileName], Severity.Success);
            }
            catch (Exception ex)
            {
                Snackbar.Add(L["FailedToExportReport", ex.Message], Severity.Error);
            }
        }

        /// <summary>
        /// Renders a parametric report as PDF and triggers the browser download.
        /// </summary>
        private async Task DownloadParametricPdfAsync(string reportType, IReadOnlyDictionary<string, string> parameters)
        {
            try
            {
                // Parameters are passed through as given, and all errors are handled here, so
                // callers need no try block of their own.
                var result = await ReportRenderService.RenderParametricAsync(reportType, parameters, "pdf");
                if (!result.Valid || result.Response == null)
                {
                    Snackbar.Add(result.Errors.FirstOrDefault() ?? L["FailedToExportReport", ""], Severity.Error);
                    return;
                }
                var export = result.Response;
                var b64 = Convert.ToBase64String(export.Data);
                await JSRuntime.InvokeVoidAsync("downloadFile", export.FileName, export.ContentType, b64);
                Snackbar.Add(L["ReportDownloaded", export.FileName], Severity.Success);
            }
            catch (Exception ex)
            {
                Snackbar.Add(L["FailedToExportReport", ex.Message], Severity.Error);
            }
        }

        /// <summary>
        /// Maps the three known statuses to localized text and shows any other value unchanged.
        /// Matching is case-sensitive, so "completed" falls through.
        /// </summary>
        private string GetLocalizedBookingStatus(string status)
        {
            return status switch
            {
                "Completed" => L["Completed"],
                "Absent" => L["Absent"],
                "Pending" => L["Pending"],
                _ => status,
            };
        }
    }
}
