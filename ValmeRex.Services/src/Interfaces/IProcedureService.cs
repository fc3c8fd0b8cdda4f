/*
 * Declares a Clinical-tagged remote contract for a patient's procedure records. Unlike the
 * procedure log contract, create and update are separate calls, and update takes the target id
 * apart from the ProcedureRecordDto. All results come wrapped in OperationResult, and every method
 * takes an optional cancellation token.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces
{
    /// <summary>
    /// Service for managing medical procedures and treatments
    /// </summary>
    [RemoteService(RemoteAccess.Clinical)]
    public interface IProcedureService
    {
        Task<OperationResult<IEnumerable<ProcedureRecordDto>>> GetPatientProceduresAsync(Guid patientId, CancellationToken cancellationToken = default);
        Task<OperationResult<ProcedureRecordDto>> GetProcedureByIdAsync(Guid id, CancellationToken cancellationToken = default);
        Task<OperationResult<ProcedureRecordDto>> CreateProcedureAsync(ProcedureRecordDto dto, CancellationToken cancellationToken = default);
        Task<OperationResult<ProcedureRecordDto>> UpdateProcedureAsync(Guid id, ProcedureRecordDto dto, CancellationToken cancellationToken = default);
        Task<OperationResult> DeleteProcedureAsync(Guid id, CancellationToken cancellationToken = default);
    }
}
