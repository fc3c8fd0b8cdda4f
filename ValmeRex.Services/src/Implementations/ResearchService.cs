/*
 * Exposes research studies and their enrolled subjects to callers as DTOs, reading and writing
 * through two injected repositories, one for each entity. Each public method wraps its work in a
 * try block and turns any thrown exception into a failed OperationResult carrying the exception
 * message, so callers inspect the result instead of catching. Reads build Entity Framework queries
 * with Include for the navigation data the two static mappers need. Writes copy DTO fields onto
 * entities and map the stored entity back. Study DTOs derive a current enrollment count from
 * whichever subjects are loaded with the study.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class ResearchService : IResearchService
{
    /// <summary>
    /// The two repositories are used independently, and no method writes through both, so enrolling
    /// or updating a subject never saves the study row.
    /// </summary>
    private readonly IRepository<ResearchStudy> _studyRepo;
    private readonly IRepository<ResearchSubject> _subjectRepo;

    public ResearchService(
        IRepository<ResearchStudy> studyRepo,
        IRepository<ResearchSubject> subjectRepo)
    {
        _studyRepo = studyRepo;
        _subjectRepo = subjectRepo;
    }

    public async Task<OperationResult<IEnumerable<ResearchStudyDto>>> GetStudiesAsync(CancellationToken ct = default)
    {
        try
        {
            // Both Includes feed MapStudyToDto, which reads the investigator's Name and counts
            // Subjects. Without them the name would come out null and the count 0. Studies come
            // back sorted by Name.
            var studies = await _studyRepo.Query()
                .Include(e => e.PrincipalInvestigator)
                .Include(e => e.Subjects)
                .OrderBy(e => e.Name)
                .ToListAsync(ct);
            return OperationResult<IEnumerable<ResearchStudyDto>>.Success(studies.Select(MapStudyToDto));
        }
        catch (Exception ex)
        {
            // Cancellation through ct also lands here, because OperationCanceledException is an
            // Exception, so it is reported as a failure rather than rethrown.
            return OperationResult<IEnumerable<ResearchStudyDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ResearchStudyDto>> GetStudyByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _studyRepo.Query()
                .Include(x => x.PrincipalInvestigator)
                .Include(x => x.Subjects)
                .FirstOrDefaultAsync(x => x.Id == id, ct);
            // A missing id is not treated as an exception: a fresh result gets a not-found error
            // naming ResearchStudy and is returned without calling the mapper.
            if (entity is null) { var r = new OperationResult<ResearchStudyDto>(); r.AddNotFoundError(nameof(ResearchStudy)); return r; }
            return OperationResult<ResearchStudyDto>.Success(MapStudyToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<ResearchStudyDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ResearchStudyDto>> CreateStudyAsync(ResearchStudyDto dto, CancellationToken ct = default)
    {
        try
        {
            // Id is not set here, so the mapped Id comes from whatever AddAsync returns. A new
            // study has no subjects, so CurrentEnrollment maps to 0.
            var entity = new ResearchStudy
            {
                Name = dto.Name,
                Description = dto.Description,
                ProtocolNumber = dto.ProtocolNumber,
                Status = dto.Status,
                Phase = dto.Phase,
                PrincipalInvestigatorId = dto.PrincipalInvestigatorId,
                SponsorName = dto.SponsorName,
                IrbApprovalNumber = dto.IrbApprovalNumber,
                StartDate = dto.StartDate,
                EndDate = dto.EndDate,
                TargetEnrollment = dto.TargetEnrollment,
                InclusionCriteria = dto.InclusionCriteria,
                ExclusionCriteria = dto.ExclusionCriteria
            };
            var created = await _studyRepo.AddAsync(entity, ct);
            return OperationResult<ResearchStudyDto>.Success(MapStudyToDto(created));
        }
        catch (Exception ex)
        {
            return OperationResult<ResearchStudyDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ResearchStudyDto>> UpdateStudyAsync(Guid id, ResearchStudyDto dto, CancellationToken ct = default)
    {
        try
        {
            // This entity is loaded without Includes, so the returned DTO's investigator name and
            // enrollment count depend on what navigation data it happens to carry. A null Subjects
            // collection maps to 0.
            var entity = await _studyRepo.GetByIdAsync(id, ct);
            if (entity is null) { var r = new OperationResult<ResearchStudyDto>(); r.AddNotFoundError(nameof(ResearchStudy)); return r; }
            // Only these eight fields are taken from the DTO. ProtocolNumber,
            // PrincipalInvestigatorId, SponsorName, IrbApprovalNumber and StartDate keep their
            // stored values whatever the DTO holds.
            entity.Name = dto.Name;
            entity.Description = dto.Description;
            entity.Status = dto.Status;
            entity.Phase = dto.Phase;
            entity.EndDate = dto.EndDate;
            entity.TargetEnrollment = dto.TargetEnrollment;
            entity.InclusionCriteria = dto.InclusionCriteria;
            entity.ExclusionCriteria = dto.ExclusionCriteria;
            // ModifiedAt is stamped in UTC before UpdateAsync, so the saved row carries the new
            // time.
            entity.ModifiedAt = DateTime.UtcNow;
            await _studyRepo.UpdateAsync(entity, ct);
            return OperationResult<ResearchStudyDto>.Success(MapStudyToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<ResearchStudyDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteStudyAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // No existence check comes before the delete. The outcome for an unknown id rests with
            // the repository, and any exception it throws becomes a failure.
            await _studyRepo.DeleteAsync(id, ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<ResearchSubjectDto>>> GetStudySubjectsAsync(Guid studyId, CancellationToken ct = default)
    {
        try
        {
            // Patient is included so PatientName can be filled. Ordering by EnrolledDate lists
            // subjects in enrollment order because EnrollSubjectAsync sets that date from the
            // clock. An unknown studyId yields an empty but successful list.
            var subjects = await _subjectRepo.Query()
                .Include(e => e.Patient)
                .Where(e => e.ResearchStudyId == studyId)
                .OrderBy(e => e.EnrolledDate)
                .ToListAsync(ct);
            return OperationResult<IEnumerable<ResearchSubjectDto>>.Success(subjects.Select(MapSubjectToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ResearchSubjectDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ResearchSubjectDto>> EnrollSubjectAsync(ResearchSubjectDto dto, CancellationToken ct = default)
    {
        try
        {
            // Status and EnrolledDate are set by the server and not taken from the DTO. Every new
            // subject starts as Enrolled at the current UTC time, which makes it count toward its
            // study's CurrentEnrollment.
            var entity = new ResearchSubject
            {
                ResearchStudyId = dto.ResearchStudyId,
                PatientId = dto.PatientId,
                SubjectNumber = dto.SubjectNumber,
                Status = ResearchSubjectStatus.Enrolled,
                EnrolledDate = DateTime.UtcNow,
                ConsentDate = dto.ConsentDate,
                StudyArm = dto.StudyArm,
                Notes = dto.Notes
            };
            var created = await _subjectRepo.AddAsync(entity, ct);
            return OperationResult<ResearchSubjectDto>.Success(MapSubjectToDto(created));
        }
        catch (Exception ex)
        {
            return OperationResult<ResearchSubjectDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ResearchSubjectDto>> UpdateSubjectStatusAsync(Guid id, ResearchSubjectStatus status, CancellationToken ct = default)
    {
        try
        {
            var entity = await _subjectRepo.GetByIdAsync(id, ct);
            if (entity is null) { var r = new OperationResult<ResearchSubjectDto>(); r.AddNotFoundError("ResearchSubject"); return r; }
            entity.Status = status;
            // Both Withdrawn and Completed stamp WithdrawnDate with the current time. Any other
            // status leaves an earlier WithdrawnDate in place; for example, setting Enrolled after
            // Withdrawn keeps the old date.
            if (status == ResearchSubjectStatus.Withdrawn || status == ResearchSubjectStatus.Completed)
                entity.WithdrawnDate = DateTime.UtcNow;
            entity.ModifiedAt = DateTime.UtcNow;
            await _subjectRepo.UpdateAsync(entity, ct);
            return OperationResult<ResearchSubjectDto>.Success(MapSubjectToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<ResearchSubjectDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// CurrentEnrollment counts only subjects whose status is Enrolled. A study with 5 subjects, of
    /// which 2 are Withdrawn and 1 is Completed, maps to 2. Navigations that were not loaded give a
    /// null investigator name and a count of 0.
    /// </summary>
    private static ResearchStudyDto MapStudyToDto(ResearchStudy e) => new()
    {
        Id = e.Id,
        Name = e.Name,
        Description = e.Description,
        ProtocolNumber = e.ProtocolNumber,
        Status = e.Status,
        Phase = e.Phase,
        PrincipalInvestigatorId = e.PrincipalInvestigatorId,
        PrincipalInvestigatorName = e.PrincipalInvestigator?.Name,
        SponsorName = e.SponsorName,
        IrbApprovalNumber = e.IrbApprovalNumber,
        StartDate = e.StartDate,
        EndDate = e.EndDate,
        TargetEnrollment = e.TargetEnrollment,
        CurrentEnrollment = e.Subjects?.Count(s => s.Status == ResearchSubjectStatus.Enrolled) ?? 0,
        InclusionCriteria = e.InclusionCriteria,
        ExclusionCriteria = e.ExclusionCriteria
    };

    /// <summary>
    /// PatientName is null whenever Patient is not loaded, and only GetStudySubjectsAsync includes
    /// it.
    /// </summary>
    private static ResearchSubjectDto MapSubjectToDto(ResearchSubject e) => new()
    {
        Id = e.Id,
        ResearchStudyId = e.ResearchStudyId,
        PatientId = e.PatientId,
        PatientName = e.Patient?.Name,
        SubjectNumber = e.SubjectNumber,
        Status = e.Status,
        EnrolledDate = e.EnrolledDate,
        WithdrawnDate = e.WithdrawnDate,
        ConsentDate = e.ConsentDate,
        StudyArm = e.StudyArm,
        Notes = e.Notes
    };
}
