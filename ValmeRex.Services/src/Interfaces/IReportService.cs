/*
 * Declares async builders for the same four report DTOs that IReportExportService exports. Each
 * returns its DTO directly rather than inside an OperationResult.
 */
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

public interface IReportService
{
    Task<PrescriptionReportDto> GetPrescriptionReportAsync(Guid examinationId, CancellationToken cancellationToken = default);
    Task<PatientVisitSummaryDto> GetPatientVisitSummaryAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<DailyBookingReportDto> GetDailyBookingReportAsync(DateTime date, CancellationToken cancellationToken = default);
    /// <summary>
    /// The month is chosen by separate year and month integers.
    /// </summary>
    Task<MonthlyStatsReportDto> GetMonthlyStatsReportAsync(int year, int month, CancellationToken cancellationToken = default);
}
