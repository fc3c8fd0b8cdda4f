using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Offloading;

/// <summary>
/// Background-thread offload decorator for <see cref="ILookupService"/>.
/// </summary>
[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class OffloadedLookupService : ILookupService
{
    private readonly Func<ILookupService> _resolve;
    private readonly LocalServiceCallGate _gate;
    private ILookupService? _inner;

    public OffloadedLookupService(Func<ILookupService> resolve, LocalServiceCallGate gate)
    {
        _resolve = resolve;
        _gate = gate;
    }

    private ILookupService Inner => _inner ??= _resolve();

    public Task<IEnumerable<GenderDto>> GetGendersAsync(CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetGendersAsync(cancellationToken), cancellationToken);

    public Task<IEnumerable<BloodTypeDto>> GetBloodTypesAsync(CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetBloodTypesAsync(cancellationToken), cancellationToken);

    public Task<IEnumerable<ChronicDto>> GetChronicsAsync(CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetChronicsAsync(cancellationToken), cancellationToken);

    public Task<IEnumerable<DiagnosisDto>> GetDiagnosesAsync(CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetDiagnosesAsync(cancellationToken), cancellationToken);

    public Task<IEnumerable<DiagnosisDto>> SearchDiagnosesAsync(string searchTerm, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.SearchDiagnosesAsync(searchTerm, cancellationToken), cancellationToken);

    public Task<IEnumerable<MedicationUsageDto>> GetMedicationUsagesAsync(CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetMedicationUsagesAsync(cancellationToken), cancellationToken);

    public Task<IEnumerable<MedicationTypeDto>> GetMedicationTypesAsync(CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetMedicationTypesAsync(cancellationToken), cancellationToken);

    public Task<IEnumerable<MedicalInvestigationDto>> GetMedicalInvestigationsAsync(CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetMedicalInvestigationsAsync(cancellationToken), cancellationToken);

    public Task<IEnumerable<MedicalInvestigationDto>> SearchMedicalInvestigationsAsync(string searchTerm, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.SearchMedicalInvestigationsAsync(searchTerm, cancellationToken), cancellationToken);

    public Task<IEnumerable<MedicalInvestigationDto>> GetMedicalInvestigationsByIdsAsync(IReadOnlyCollection<Guid> ids, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetMedicalInvestigationsByIdsAsync(ids, cancellationToken), cancellationToken);
}
