/*
 * Remote contract at the Clinical access level for managing treatment protocols: list, fetch by
 * id, create, update and delete.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface ITreatmentProtocolService
{
    Task<OperationResult<IEnumerable<TreatmentProtocolDto>>> GetProtocolsAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<TreatmentProtocolDto?>> GetProtocolByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<TreatmentProtocolDto>> CreateProtocolAsync(TreatmentProtocolDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Update takes the id separately from the DTO, and like GetProtocolByIdAsync its result
    /// carries a nullable protocol.
    /// </summary>
    Task<OperationResult<TreatmentProtocolDto?>> UpdateProtocolAsync(Guid id, TreatmentProtocolDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteProtocolAsync(Guid id, CancellationToken cancellationToken = default);
}
