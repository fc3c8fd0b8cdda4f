/*
 * Declares create, read, update and delete operations for patient relationships, plus a separate
 * query for guardian relationships. It is marked with RemoteService(RemoteAccess.Patients).
 */
using ValmeRex.Services.Remoting;
using ValmeRex.Services.DTOs;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Patients)]
public interface IPatientRelationshipService
{
    Task<OperationResult<IEnumerable<PatientRelationshipDto>>> GetRelationshipsByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Has the same signature as the general relationship query but is kept as a separate method
    /// for guardian relationships.
    /// </summary>
    Task<OperationResult<IEnumerable<PatientRelationshipDto>>> GetGuardianRelationshipsByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<PatientRelationshipDto?>> GetRelationshipByIdAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Create and update share the PatientRelationshipCreateUpdateDto type.
    /// </summary>
    Task<OperationResult<PatientRelationshipDto>> CreateRelationshipAsync(PatientRelationshipCreateUpdateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes no separate id parameter; only the DTO is passed.
    /// </summary>
    Task<OperationResult<PatientRelationshipDto>> UpdateRelationshipAsync(PatientRelationshipCreateUpdateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteRelationshipAsync(Guid id, CancellationToken cancellationToken = default);
}
