using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Offloading;

/// <summary>
/// Background-thread offload decorator for <see cref="IExaminationService"/>.
/// </summary>
[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class OffloadedExaminationService : IExaminationService
{
    private readonly Func<IExaminationService> _resolve;
    private readonly LocalServiceCallGate _gate;
    private IExaminationService? _inner;

    public OffloadedExaminationService(Func<IExaminationService> resolve, LocalServiceCallGate gate)
    {
        _resolve = resolve;
        _gate = gate;
    }

    private IExaminationService Inner => _inner ??= _resolve();

    public Task<OperationResult<IEnumerable<ExaminationDto>>> GetExaminationsByPatientAsync(Guid patientId, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetExaminationsByPatientAsync(patientId, cancellationToken), cancellationToken);

    public Task<OperationResult<IEnumerable<ExaminationDto>>> GetExaminationsByDateRangeAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetExaminationsByDateRangeAsync(startDate, endDate, cancellationToken), cancellationToken);

    public Task<OperationResult<IEnumerable<ExaminationDto>>> GetAllVisitsAsync(ExaminationFilterDto? filter, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetAllVisitsAsync(filter, cancellationToken), cancellationToken);

    public Task<OperationResult<ExaminationDto>> GetExaminationByIdAsync(Guid id, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetExaminationByIdAsync(id, cancellationToken), cancellationToken);

    public Task<OperationResult<ExaminationDto>> CreateExaminationAsync(ExaminationCreateUpdateDto dto, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.CreateExaminationAsync(dto, cancellationToken), cancellationToken);

    public Task<OperationResult<ExaminationDto>> UpdateExaminationAsync(ExaminationCreateUpdateDto dto, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.UpdateExaminationAsync(dto, cancellationToken), cancellationToken);

    public Task<OperationResult<ExaminationDto>> UpsertAsync(ExaminationCreateUpdateDto dto, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.UpsertAsync(dto, cancellationToken), cancellationToken);

    public Task<OperationResult> DeleteExaminationAsync(Guid id, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.DeleteExaminationAsync(id, cancellationToken), cancellationToken);
}
