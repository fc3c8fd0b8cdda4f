/*
 * Contract for patient imaging studies, marked for Clinical remote access, with list by patient,
 * fetch by id, create, update and delete.
 */
namespace ValmeRex.Services.Interfaces;

using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

[RemoteService(RemoteAccess.Clinical)]
public interface IMedicalImagingService
{
    Task<OperationResult<IEnumerable<ImagingStudyDto>>> GetPatientStudiesAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<ImagingStudyDto>> GetStudyByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<ImagingStudyDto>> CreateStudyAsync(ImagingStudyDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the study id separately from the DTO, so the record to change comes from this argument
    /// rather than from the DTO.
    /// </summary>
    Task<OperationResult<ImagingStudyDto>> UpdateStudyAsync(Guid id, ImagingStudyDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteStudyAsync(Guid id, CancellationToken cancellationToken = default);
}
