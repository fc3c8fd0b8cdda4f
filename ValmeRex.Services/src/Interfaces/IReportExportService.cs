/*
 * Declares synchronous exports that each turn one of four report DTOs into an ExportResultDto.
 * Unlike most contracts here, it carries no RemoteService attribute.
 */
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

public interface IReportExportService
{
    ExportResultDto ExportPrescriptionReport(PrescriptionReportDto report);
    ExportResultDto ExportPatientVisitSummary(PatientVisitSummaryDto report);
    ExportResultDto ExportDailyBookingReport(DailyBookingReportDto report);
    ExportResultDto ExportMonthlyStatsReport(MonthlyStatsReportDto report);
}
