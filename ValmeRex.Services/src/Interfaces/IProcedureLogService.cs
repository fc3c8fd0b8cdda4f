/*
 * Declares a Clinical-tagged remote contract for procedure log entries, read per patient or by id.
 * A single CreateOrUpdateAsync takes a separate create/update DTO and returns the stored
 * ProcedureLogDto, and deletes return an OperationResult with no payload.
 */
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface IProcedureLogService
{
    Task<OperationResult<IEnumerable<ProcedureLogDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<ProcedureLogDto>> GetByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<ProcedureLogDto>> CreateOrUpdateAsync(ProcedureLogCreateUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);
}
