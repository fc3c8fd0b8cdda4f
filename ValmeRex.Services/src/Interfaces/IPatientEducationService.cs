/*
 * Declares operations to manage education materials and assign them to patients, list a patient's
 * assignments and mark an assignment viewed. It is marked with
 * RemoteService(RemoteAccess.Patients), and every method returns an OperationResult.
 */
using ValmeRex.Services.Remoting;
using ValmeRex.Services.DTOs;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Patients)]
public interface IPatientEducationService
{
    /// <summary>
    /// The category filter is optional and defaults to null.
    /// </summary>
    Task<OperationResult<IEnumerable<EducationMaterialDto>>> GetMaterialsAsync(string? category = null, CancellationToken ct = default);
    /// <summary>
    /// A single DTO type serves both create and update, and the returned payload is nullable.
    /// </summary>
    Task<OperationResult<EducationMaterialDto?>> CreateOrUpdateMaterialAsync(EducationMaterialCreateUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteMaterialAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<IEnumerable<PatientEducationAssignmentDto>>> GetAssignmentsAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<PatientEducationAssignmentDto?>> AssignMaterialAsync(PatientEducationAssignCreateDto dto, CancellationToken ct = default);
    /// <summary>
    /// Takes an assignment id, not a patient or material id.
    /// </summary>
    Task<OperationResult> MarkViewedAsync(Guid assignmentId, CancellationToken ct = default);
}
