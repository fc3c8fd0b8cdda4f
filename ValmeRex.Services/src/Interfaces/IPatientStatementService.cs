/*
 * Declares statement operations for a patient: listing, lookup by id, generation, marking as sent
 * and deletion. It is marked with RemoteService(RemoteAccess.Billing).
 */
using ValmeRex.Services.Remoting;
using ValmeRex.Services.DTOs;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Billing)]
public interface IPatientStatementService
{
    Task<OperationResult<IEnumerable<PatientStatementDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<PatientStatementDto?>> GetByIdAsync(Guid id, CancellationToken ct = default);
    /// <summary>
    /// Generation takes a create DTO and returns the generated statement.
    /// </summary>
    Task<OperationResult<PatientStatementDto>> GenerateStatementAsync(PatientStatementCreateDto dto, CancellationToken ct = default);
    /// <summary>
    /// The caller supplies the sending method as a free-form string.
    /// </summary>
    Task<OperationResult> MarkSentAsync(Guid id, string sentMethod, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);
}
