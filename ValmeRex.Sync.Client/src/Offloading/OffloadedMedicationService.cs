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
/// Background-thread offload decorator for <see cref="IMedicationService"/>.
/// </summary>
[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class OffloadedMedicationService : IMedicationService
{
    private readonly Func<IMedicationService> _resolve;
    private readonly LocalServiceCallGate _gate;
    private IMedicationService? _inner;

    public OffloadedMedicationService(Func<IMedicationService> resolve, LocalServiceCallGate gate)
    {
        _resolve = resolve;
        _gate = gate;
    }

    private IMedicationService Inner => _inner ??= _resolve();

    public Task<OperationResult<IEnumerable<MedicationDto>>> GetAllMedicationsAsync(CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetAllMedicationsAsync(cancellationToken), cancellationToken);

    public Task<OperationResult<IEnumerable<MedicationDto>>> SearchMedicationsAsync(string searchTerm, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.SearchMedicationsAsync(searchTerm, cancellationToken), cancellationToken);

    public Task<OperationResult<MedicationDto>> GetMedicationByIdAsync(Guid id, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetMedicationByIdAsync(id, cancellationToken), cancellationToken);

    public Task<OperationResult<MedicationDto>> CreateMedicationAsync(MedicationCreateUpdateDto dto, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.CreateMedicationAsync(dto, cancellationToken), cancellationToken);

    public Task<OperationResult<MedicationDto>> UpdateMedicationAsync(MedicationCreateUpdateDto dto, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.UpdateMedicationAsync(dto, cancellationToken), cancellationToken);

    public Task<OperationResult> DeleteMedicationAsync(Guid id, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.DeleteMedicationAsync(id, cancellationToken), cancellationToken);
}
