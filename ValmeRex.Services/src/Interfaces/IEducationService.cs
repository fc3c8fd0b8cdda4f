/*
 * Declares the contract for a library of educational materials and for assigning them to patients.
 * Materials have full create, read, update and delete calls. Assignments are listed per patient,
 * created from their own create DTO, marked as viewed, or removed by assignment id. Every call is
 * asynchronous and reports through OperationResult.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Marked for remote access at the FrontDesk level, unlike the Clinical-level interfaces alongside
/// it.
/// </summary>
[RemoteService(RemoteAccess.FrontDesk)]
public interface IEducationService
{
    /// <summary>
    /// The category argument is optional and defaults to null, so callers may pass only a token, by
    /// name.
    /// </summary>
    Task<OperationResult<IEnumerable<EducationalMaterialDto>>> GetMaterialsAsync(string? category = null, CancellationToken cancellationToken = default);
    Task<OperationResult<EducationalMaterialDto>> GetMaterialByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<EducationalMaterialDto>> CreateMaterialAsync(EducationalMaterialDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<EducationalMaterialDto>> UpdateMaterialAsync(EducationalMaterialDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteMaterialAsync(Guid id, CancellationToken cancellationToken = default);

    Task<OperationResult<IEnumerable<PatientEducationAssignmentDto>>> GetAssignmentsByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<PatientEducationAssignmentDto>> AssignMaterialAsync(PatientEducationAssignmentCreateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Marking an assignment as viewed returns an assignment DTO rather than a bare result.
    /// </summary>
    Task<OperationResult<PatientEducationAssignmentDto>> MarkAsViewedAsync(Guid assignmentId, CancellationToken cancellationToken = default);
    Task<OperationResult> RemoveAssignmentAsync(Guid assignmentId, CancellationToken cancellationToken = default);
}
