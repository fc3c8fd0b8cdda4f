/*
 * Contract for chronic-disease care programs and patient enrolment in them, exposed remotely at
 * Clinical access. Programs are managed by id. Enrolments are listed per patient, created from a
 * PatientDiseaseEnrollmentDto and removed by enrolment id rather than by patient and program.
 * Every call returns an OperationResult.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Chronic-disease care programs and patient enrolment.
/// </summary>
[RemoteService(RemoteAccess.Clinical)]
public interface IDiseaseProgramService
{
    Task<OperationResult<IEnumerable<DiseaseProgramDto>>> GetProgramsAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<DiseaseProgramDto>> GetProgramByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<DiseaseProgramDto>> CreateProgramAsync(DiseaseProgramDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Update takes the program id separately from the DTO, while EnrollPatientAsync takes only the
    /// DTO.
    /// </summary>
    Task<OperationResult<DiseaseProgramDto>> UpdateProgramAsync(Guid id, DiseaseProgramDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteProgramAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<PatientDiseaseEnrollmentDto>>> GetPatientEnrollmentsAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<PatientDiseaseEnrollmentDto>> EnrollPatientAsync(PatientDiseaseEnrollmentDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> UnenrollPatientAsync(Guid enrollmentId, CancellationToken cancellationToken = default);
}
