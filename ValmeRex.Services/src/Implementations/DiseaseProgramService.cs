/*
 * Manages disease programs and the enrollments that attach patients to them. Program reads load
 * each program's enrollments so the mapper can count the active ones. Ending an enrollment changes
 * its status to Completed rather than deleting it, and only Active enrollments are counted.
 * Deleting a program, by contrast, goes straight to the repository's DeleteAsync. As in the other
 * services, exceptions are caught and returned as failure results with the exception message.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class DiseaseProgramService : IDiseaseProgramService
{
    /// <summary>
    /// Reads and writes programs. Queries that need counts Include the Enrollments collection.
    /// </summary>
    private readonly IRepository<DiseaseProgram> _programRepo;
    /// <summary>
    /// Reads and writes enrollments separately from their program, for per-patient listing and
    /// status changes.
    /// </summary>
    private readonly IRepository<PatientDiseaseEnrollment> _enrollmentRepo;

    public DiseaseProgramService(
        IRepository<DiseaseProgram> programRepo,
        IRepository<PatientDiseaseEnrollment> enrollmentRepo)
    {
        _programRepo = programRepo;
        _enrollmentRepo = enrollmentRepo;
    }

    /// <summary>
    /// Only active programs are listed. Enrollments are included because MapProgramToDto derives
    /// EnrollmentCount from them.
    /// </summary>
    public async Task<OperationResult<IEnumerable<DiseaseProgramDto>>> GetProgramsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var programs = await _programRepo.Query()
                .Where(p => p.IsActive)
                .Include(p => p.Enrollments)
                .OrderBy(p => p.Name)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<DiseaseProgramDto>>.Success(programs.Select(MapProgramToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<DiseaseProgramDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// There is no IsActive filter here, so a program hidden from GetProgramsAsync can still be
    /// fetched by id.
    /// </summary>
    public async Task<OperationResult<DiseaseProgramDto>> GetProgramByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var program = await _programRepo.Query()
                .Include(x => x.Enrollments)
                    .ThenInclude(e => e.Patient)
                .FirstOrDefaultAsync(x => x.Id == id, cancellationToken);

            if (program == null)
            {
                var result = new OperationResult<DiseaseProgramDto>();
                result.AddNotFoundError("DiseaseProgram");
                return result;
            }

            return OperationResult<DiseaseProgramDto>.Success(MapProgramToDto(program));
        }
        catch (Exception ex)
        {
            return OperationResult<DiseaseProgramDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<DiseaseProgramDto>> CreateProgramAsync(DiseaseProgramDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // IsActive and Enrollments are not taken from the dto and keep whatever the entity
            // sets on construction.
            var entity = new DiseaseProgram
            {
                Name = dto.Name,
                Description = dto.Description,
                DiseaseType = dto.DiseaseType,
                DurationMonths = dto.DurationMonths
            };

            var created = await _programRepo.AddAsync(entity, cancellationToken);
            return OperationResult<DiseaseProgramDto>.Success(MapProgramToDto(created));
        }
        catch (Exception ex)
        {
            return OperationResult<DiseaseProgramDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// IsActive is copied from the dto, so setting it false here removes the program from
    /// GetProgramsAsync.
    /// </summary>
    public async Task<OperationResult<DiseaseProgramDto>> UpdateProgramAsync(Guid id, DiseaseProgramDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _programRepo.GetByIdAsync(id, cancellationToken);
            if (entity == null)
            {
                var result = new OperationResult<DiseaseProgramDto>();
                result.AddNotFoundError("DiseaseProgram");
                return result;
            }

            entity.Name = dto.Name;
            entity.Description = dto.Description;
            entity.DiseaseType = dto.DiseaseType;
            entity.DurationMonths = dto.DurationMonths;
            entity.IsActive = dto.IsActive;
            entity.ModifiedAt = DateTime.UtcNow;

            await _programRepo.UpdateAsync(entity, cancellationToken);
            return OperationResult<DiseaseProgramDto>.Success(MapProgramToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<DiseaseProgramDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// There is no lookup first. What happens for an unknown id depends on the repository's
    /// DeleteAsync.
    /// </summary>
    public async Task<OperationResult> DeleteProgramAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            await _programRepo.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// The patient, program and employee are all included so every name in the dto is filled.
    /// Results are newest enrollment first.
    /// </summary>
    public async Task<OperationResult<IEnumerable<PatientDiseaseEnrollmentDto>>> GetPatientEnrollmentsAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            var enrollments = await _enrollmentRepo.Query()
                .Include(e => e.Patient)
                .Include(e => e.DiseaseProgram)
                .Include(e => e.AssignedEmployee)
                .Where(e => e.PatientId == patientId)
                .OrderByDescending(e => e.EnrolledDate)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<PatientDiseaseEnrollmentDto>>.Success(enrollments.Select(MapEnrollmentToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<PatientDiseaseEnrollmentDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<PatientDiseaseEnrollmentDto>> EnrollPatientAsync(PatientDiseaseEnrollmentDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // The status is always Active, whatever the dto carries.
            var entity = new PatientDiseaseEnrollment
            {
                PatientId = dto.PatientId,
                DiseaseProgramId = dto.DiseaseProgramId,
                AssignedEmployeeId = dto.AssignedEmployeeId,
                Status = DiseaseEnrollmentStatus.Active,
                Notes = dto.Notes
            };

            var created = await _enrollmentRepo.AddAsync(entity, cancellationToken);
            // The created entity has no loaded navigations, so PatientName, ProgramName and
            // AssignedEmployeeName may be null in this result.
            return OperationResult<PatientDiseaseEnrollmentDto>.Success(MapEnrollmentToDto(created));
        }
        catch (Exception ex)
        {
            return OperationResult<PatientDiseaseEnrollmentDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// The record is kept and marked Completed with a UTC completion time. It still appears in
    /// GetPatientEnrollmentsAsync but no longer counts toward EnrollmentCount.
    /// </summary>
    public async Task<OperationResult> UnenrollPatientAsync(Guid enrollmentId, CancellationToken cancellationToken = default)
    {
        try
        {
            var enrollment = await _enrollmentRepo.GetByIdAsync(enrollmentId, cancellationToken);
            if (enrollment == null)
            {
                var result = new OperationResult();
                result.AddNotFoundError("PatientDiseaseEnrollment");
                return result;
            }

            enrollment.Status = DiseaseEnrollmentStatus.Completed;
            enrollment.CompletedDate = DateTime.UtcNow;
            enrollment.ModifiedAt = DateTime.UtcNow;

            await _enrollmentRepo.UpdateAsync(enrollment, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Only Active enrollments are counted. For example, two Active and one Completed give 2, and
    /// an unloaded collection gives 0.
    /// </summary>
    private static DiseaseProgramDto MapProgramToDto(DiseaseProgram p) => new()
    {
        Id = p.Id,
        Name = p.Name,
        Description = p.Description,
        DiseaseType = p.DiseaseType,
        DurationMonths = p.DurationMonths,
        IsActive = p.IsActive,
        EnrollmentCount = p.Enrollments?.Count(e => e.Status == DiseaseEnrollmentStatus.Active) ?? 0
    };

    /// <summary>
    /// Each name is null when its navigation was not loaded. Status is the enum's name as a string.
    /// </summary>
    private static PatientDiseaseEnrollmentDto MapEnrollmentToDto(PatientDiseaseEnrollment e) => new()
    {
        Id = e.Id,
        PatientId = e.PatientId,
        PatientName = e.Patient?.Name,
        DiseaseProgramId = e.DiseaseProgramId,
        ProgramName = e.DiseaseProgram?.Name,
        AssignedEmployeeId = e.AssignedEmployeeId,
        AssignedEmployeeName = e.AssignedEmployee?.Name,
        Status = e.Status.ToString(),
        EnrolledDate = e.EnrolledDate,
        CompletedDate = e.CompletedDate,
        NextReviewDate = e.NextReviewDate,
        Notes = e.Notes
    };
}
