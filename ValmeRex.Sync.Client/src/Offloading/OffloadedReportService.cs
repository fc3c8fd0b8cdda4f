using System;
using System.CodeDom.Compiler;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Offloading;

/// <summary>
/// Background-thread offload decorator for <see cref="IReportService"/>.
/// </summary>
[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class OffloadedReportService : IReportService
{
    private readonly Func<IReportService> _resolve;
    private readonly LocalServiceCallGate _gate;
    private IReportService? _inner;

    public OffloadedReportService(Func<IReportService> resolve, LocalServiceCallGate gate)
    {
        _resolve = resolve;
        _gate = gate;
    }

    private IReportService Inner => _inner ??= _resolve();

    public Task<PrescriptionReportDto?> GetPrescriptionReportAsync(Guid examinationId, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetPrescriptionReportAsync(examinationId, cancellationToken), cancellationToken);

    public Task<PatientVisitSummaryDto?> GetPatientVisitSummaryAsync(Guid patientId, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetPatientVisitSummaryAsync(patientId, cancellationToken), cancellationToken);

    public Task<DailyBookingReportDto> GetDailyBookingReportAsync(DateTime date, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetDailyBookingReportAsync(date, cancellationToken), cancellationToken);

    public Task<MonthlyStatsReportDto> GetMonthlyStatsReportAsync(int year, int month, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetMonthlyStatsReportAsync(year, month, cancellationToken), cancellationToken);
}
