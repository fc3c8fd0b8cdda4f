/*
 * Manages population cohorts, the patients enrolled in them and the metrics recorded against them,
 * reading and writing through three injected repositories, one for each entity. Each public method
 * wraps its repository work in a try block and turns any exception into a failed OperationResult
 * carrying only the exception message. Because the catch takes every Exception, a cancelled token
 * also comes back as a failed result instead of a thrown cancellation. Entities are built from
 * incoming DTOs with server-side UTC timestamps and turned back into DTOs by the private static
 * mappers at the end. The list queries eager-load the related patient or cohort so those mappers
 * can fill in display names.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class PopulationHealthService : IPopulationHealthService
{
    private readonly IRepository<PopulationCohort> _cohortRepo;
    private readonly IRepository<CohortMember> _memberRepo;
    private readonly IRepository<PopulationMetric> _metricRepo;

    public PopulationHealthService(
        IRepository<PopulationCohort> cohortRepo,
        IRepository<CohortMember> memberRepo,
        IRepository<PopulationMetric> metricRepo)
    {
        _cohortRepo = cohortRepo;
        _memberRepo = memberRepo;
        _metricRepo = metricRepo;
    }

    public async Task<OperationResult<IEnumerable<PopulationCohortDto>>> GetCohortsAsync(CancellationToken ct = default)
    {
        try
        {
            // Cohorts come back sorted by name. An empty table gives a successful result with an
            // empty sequence, not a failure.
            var list = await _cohortRepo.Query().OrderBy(e => e.Name).ToListAsync(ct);
            // Select is deferred, so MapCohortToDto runs when the caller enumerates the result,
            // after this method has returned.
            return OperationResult<IEnumerable<PopulationCohortDto>>.Success(list.Select(MapCohortToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PopulationCohortDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PopulationCohortDto>> CreateCohortAsync(PopulationCohortDto dto, CancellationToken ct = default)
    {
        try
        {
            // Id is not copied from the DTO. CreatedDate is stamped here in UTC instead of being
            // taken from the caller.
            var entity = new PopulationCohort { Name = dto.Name, Description = dto.Description, CriteriaJson = dto.CriteriaJson, IsActive = dto.IsActive, CreatedDate = DateTime.UtcNow };
            var created = await _cohortRepo.AddAsync(entity, ct);
            // The returned DTO is mapped from the object that AddAsync hands back, not from the
            // input DTO.
            return OperationResult<PopulationCohortDto>.Success(MapCohortToDto(created));
        }
        catch (Exception ex) { return OperationResult<PopulationCohortDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PopulationCohortDto>> UpdateCohortAsync(Guid id, PopulationCohortDto dto, CancellationToken ct = default)
    {
        try
        {
            var entity = await _cohortRepo.GetByIdAsync(id, ct);
            // A missing cohort is reported through AddNotFoundError on an empty result, not
            // through the generic Failure used for exceptions.
            if (entity is null) { var r = new OperationResult<PopulationCohortDto>(); r.AddNotFoundError("PopulationCohort"); return r; }
            // Every editable field is overwritten from the DTO, so a null Description in the DTO
            // clears the stored one. Id and CreatedDate are left as they were.
            entity.Name = dto.Name; entity.Description = dto.Description;
            entity.CriteriaJson = dto.CriteriaJson; entity.IsActive = dto.IsActive;
            entity.ModifiedAt = DateTime.UtcNow;
            await _cohortRepo.UpdateAsync(entity, ct);
            // The DTO is mapped from the in-memory entity after UpdateAsync, so it shows the
            // values just assigned. ModifiedAt is not part of the cohort DTO.
            return OperationResult<PopulationCohortDto>.Success(MapCohortToDto(entity));
        }
        catch (Exception ex) { return OperationResult<PopulationCohortDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteCohortAsync(Guid id, CancellationToken ct = default)
    {
        // The outcome for an unknown id depends on DeleteAsync. Only a thrown exception becomes a
        // failure here.
        try { await _cohortRepo.DeleteAsync(id, ct); return OperationResult.Success(); }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<CohortMemberDto>>> GetCohortMembersAsync(Guid cohortId, CancellationToken ct = default)
    {
        try
        {
            // Patient is included so MapMemberToDto can fill PatientName. Members are ordered by
            // earliest enrolment, and no IsActive filter is applied, so inactive members are
            // returned too.
            var members = await _memberRepo.Query()
                .Include(e => e.Patient)
                .Where(e => e.PopulationCohortId == cohortId)
                .OrderBy(e => e.EnrolledDate)
                .ToListAsync(ct);
            return OperationResult<IEnumerable<CohortMemberDto>>.Success(members.Select(MapMemberToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<CohortMemberDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<CohortMemberDto>> AddCohortMemberAsync(CohortMemberDto dto, CancellationToken ct = default)
    {
        try
        {
            // New members are marked active and enrolled now in UTC. The DTO's Id, EnrolledDate,
            // ExitedDate and IsActive are ignored.
            var entity = new CohortMember { PopulationCohortId = dto.PopulationCohortId, PatientId = dto.PatientId, EnrolledDate = DateTime.UtcNow, IsActive = true };
            var created = await _memberRepo.AddAsync(entity, ct);
            // Nothing here loads Patient on the created entity, so the returned PatientName is
            // filled only if the returned object already carries it.
            return OperationResult<CohortMemberDto>.Success(MapMemberToDto(created));
        }
        catch (Exception ex) { return OperationResult<CohortMemberDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> RemoveCohortMemberAsync(Guid id, CancellationToken ct = default)
    {
        // Removal is by the membership's own id, not by a cohort and patient pair.
        try { await _memberRepo.DeleteAsync(id, ct); return OperationResult.Success(); }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<PopulationMetricDto>>> GetMetricsAsync(Guid? cohortId = null, CancellationToken ct = default)
    {
        try
        {
            // AsQueryable turns the Include result back into a plain IQueryable, so the
            // conditional Where below can be assigned to the same variable.
            var query = _metricRepo.Query().Include(e => e.PopulationCohort).AsQueryable();
            // With no cohort id, metrics from all cohorts are returned together, newest
            // MeasuredDate first.
            if (cohortId.HasValue)
                query = query.Where(e => e.PopulationCohortId == cohortId.Value);
            var list = await query.OrderByDescending(e => e.MeasuredDate).ToListAsync(ct);
            return OperationResult<IEnumerable<PopulationMetricDto>>.Success(list.Select(MapMetricToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PopulationMetricDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PopulationMetricDto>> RecordMetricAsync(PopulationMetricDto dto, CancellationToken ct = default)
    {
        try
        {
            // An unset MeasuredDate, meaning DateTime's default value, is replaced by the current
            // UTC time. Any other value is stored as given.
            var entity = new PopulationMetric
            {
                PopulationCohortId = dto.PopulationCohortId,
                MetricName = dto.MetricName, MetricCategory = dto.MetricCategory, 
                MetricValue = dto.MetricValue, Unit = dto.Unit,
                MeasuredDate = dto.MeasuredDate == default ? DateTime.UtcNow : dto.MeasuredDate,
                SampleSize = dto.SampleSize, Notes = dto.Notes
            };
            var created = await _metricRepo.AddAsync(entity, ct);
            // As with new members, CohortName in the returned DTO depends on whether the returned
            // entity has PopulationCohort loaded.
            return OperationResult<PopulationMetricDto>.Success(MapMetricToDto(created));
        }
        catch (Exception ex) { return OperationResult<PopulationMetricDto>.Failure(ex.Message); }
    }

    private static PopulationCohortDto MapCohortToDto(PopulationCohort e) => new()
    {
        Id = e.Id, Name = e.Name, Description = e.Description, 
        CriteriaJson = e.CriteriaJson, IsActive = e.IsActive, CreatedDate = e.CreatedDate
    };

    /// <summary>
    /// Patient?.Name yields null when the navigation was not loaded instead of throwing.
    /// </summary>
    private static CohortMemberDto MapMemberToDto(CohortMember e) => new()
    {
        Id = e.Id, PopulationCohortId = e.PopulationCohortId, PatientId = e.PatientId,
        PatientName = e.Patient?.Name, EnrolledDate = e.EnrolledDate, 
        ExitedDate = e.ExitedDate, IsActive = e.IsActive
    };

    private static PopulationMetricDto MapMetricToDto(PopulationMetric e) => new()
    {
        Id = e.Id, PopulationCohortId = e.PopulationCohortId, CohortName = e.PopulationCohort?.Name,
        MetricName = e.MetricName, MetricCategory = e.MetricCategory, MetricValue = e.MetricValue,
        Unit = e.Unit, MeasuredDate = e.MeasuredDate, SampleSize = e.SampleSize, Notes = e.Notes
    };
}
