/*
 * Serves the medication contract from two sides. Listing, search by term and lookup by id forward
 * to the offline reference service. Create, update and delete call the remote service and hand the
 * resulting task to the shared write sync object. The class adds no logic of its own: each method
 * is a single forwarding expression.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Implementations;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Medications are server-authoritative: reads come from the local cache, writes go to the server
/// and are then synced back.
/// </summary>
internal sealed class HybridMedicationService : IMedicationService
{
    private readonly OfflineMedicationReferenceService _local;
    private readonly RemoteMedicationService _remote;
    private readonly RemoteWriteSync _writeSync;

    public HybridMedicationService(OfflineMedicationReferenceService local, RemoteMedicationService remote, RemoteWriteSync writeSync)
    {
        _local = local;
        _remote = remote;
        _writeSync = writeSync;
    }

    public Task<OperationResult<IEnumerable<MedicationDto>>> GetAllMedicationsAsync(CancellationToken cancellationToken = default)
        => _local.GetAllMedicationsAsync(cancellationToken);

    /// <summary>
    /// Search runs only against the offline service, so matches depend on what that service holds,
    /// and this method never queries the server.
    /// </summary>
    public Task<OperationResult<IEnumerable<MedicationDto>>> SearchMedicationsAsync(string searchTerm, CancellationToken cancellationToken = default)
        => _local.SearchMedicationsAsync(searchTerm, cancellationToken);

    public Task<OperationResult<MedicationDto>> GetMedicationByIdAsync(Guid id, CancellationToken cancellationToken = default)
        => _local.GetMedicationByIdAsync(id, cancellationToken);

    /// <summary>
    /// The remote create is already running when WriteAsync is called, since it is evaluated as the
    /// argument. The same holds for update and delete below.
    /// </summary>
    public Task<OperationResult<MedicationDto>> CreateMedicationAsync(MedicationCreateUpdateDto dto, CancellationToken cancellationToken = default)
        => _writeSync.WriteAsync(_remote.CreateMedicationAsync(dto, cancellationToken), cancellationToken);

    public Task<OperationResult<MedicationDto>> UpdateMedicationAsync(MedicationCreateUpdateDto dto, CancellationToken cancellationToken = default)
        => _writeSync.WriteAsync(_remote.UpdateMedicationAsync(dto, cancellationToken), cancellationToken);

    public Task<OperationResult> DeleteMedicationAsync(Guid id, CancellationToken cancellationToken = default)
        => _writeSync.WriteAsync(_remote.DeleteMedicationAsync(id, cancellationToken), cancellationToken);
}
