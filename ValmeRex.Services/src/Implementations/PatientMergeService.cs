/*
 * Keeps two kinds of records for patient deduplication: candidate pairs of possibly duplicate
 * patients, each with a confidence score and review status, and logs of completed merges.
 * Candidates enter as Pending through ReportDuplicateAsync and later take whatever status is
 * passed to ResolveDuplicateAsync. Listings are sorted by confidence or by merge date, and
 * candidates can be filtered by status. MergePatientsAsync only inserts a log row built from the
 * DTO, so the code here changes no patient records itself. Every public method catches exceptions
 * and returns a failure result carrying the message.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

using Microsoft.EntityFrameworkCore;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Implementations
{
  public class PatientMergeService : IPatientMergeService
  {
    private readonly IRepository<DuplicatePatientCandidate> _dupRepo;
    /// <summary>
    /// Merge logs are only added and read in this class, never updated or deleted.
    /// </summary>
    private readonly IRepository<PatientMergeLog> _mergeRepo;

    public PatientMergeService(
        IRepository<DuplicatePatientCandidate> dupRepo,
        IRepository<PatientMergeLog> mergeRepo)
    {
      _dupRepo = dupRepo;
      _mergeRepo = mergeRepo;
    }

    public async Task<OperationResult<IEnumerable<DuplicatePatientCandidateDto>>> GetDuplicateCandidatesAsync(
        DuplicateDetectionStatus? status = null, CancellationToken ct = default)
    {
      try
      {
        // Both patients are included so MapDupToDto can fill the two names. AsQueryable widens the
        // IIncludableQueryable type so that the optional Where below can be assigned back to q.
        var q = _dupRepo.Query()
            .Include(e => e.PatientA)
            .Include(e => e.PatientB)
            .AsQueryable();

        // A null status returns candidates of every status.
        if (status.HasValue)
          q = q.Where(e => e.Status == status.Value);

        // Highest ConfidenceScore comes first, so the likeliest duplicates lead the list.
        var items = await q.OrderByDescending(e => e.ConfidenceScore).ToListAsync(ct);
        return OperationResult<IEnumerable<DuplicatePatientCandidateDto>>.Success(
            items.Select(MapDupToDto));
      }
      catch (Exception ex)
      {
        return OperationResult<IEnumerable<DuplicatePatientCandidateDto>>.Failure(ex.Message);
      }
    }

    public async Task<OperationResult<DuplicatePatientCandidateDto>> ReportDuplicateAsync(
        DuplicatePatientCandidateDto dto, CancellationToken ct = default)
    {
      try
      {
        // Status is forced to Pending and DetectedDate to now, whatever the DTO holds. No check is
        // made for an existing row with the same pair, so reporting a pair twice creates two
        // candidates.
        var entity = new DuplicatePatientCandidate
        {
          PatientAId = dto.PatientAId,
          PatientBId = dto.PatientBId,
          ConfidenceScore = dto.ConfidenceScore,
          MatchingFields = dto.MatchingFields,
          Status = DuplicateDetectionStatus.Pending,
          DetectedDate = DateTime.UtcNow
        };

        var created = await _dupRepo.AddAsync(entity, ct);
        // created comes from AddAsync without the patient navigations loaded here, so the two
        // names in the result may be null.
        return OperationResult<DuplicatePatientCandidateDto>.Success(MapDupToDto(created));
      }
      catch (Exception ex)
      {
        return OperationResult<DuplicatePatientCandidateDto>.Failure(ex.Message);
      }
    }

    public async Task<OperationResult<DuplicatePatientCandidateDto>> ResolveDuplicateAsync(
        Guid id, DuplicateDetectionStatus resolution, CancellationToken ct = default)
    {
      try
      {
        // The lookup uses the candidate row's own id, not a patient id.
        var entity = await _dupRepo.GetByIdAsync(id, ct);
        if (entity == null) { var r = new OperationResult<DuplicatePatientCandidateDto>(); r.AddNotFoundError(nameof(DuplicatePatientCandidate)); return r; }
        // Any status is accepted, including Pending, and ResolvedDate is stamped in every case.
        entity.Status = resolution;
        entity.ResolvedDate = DateTime.UtcNow;
        entity.ModifiedAt = DateTime.UtcNow;
        await _dupRepo.UpdateAsync(entity, ct);
        return OperationResult<DuplicatePatientCandidateDto>.Success(MapDupToDto(entity));
      }
      catch (Exception ex)
      {
        return OperationResult<DuplicatePatientCandidateDto>.Failure(ex.Message);
      }
    }

    public async Task<OperationResult<IEnumerable<PatientMergeLogDto>>> GetMergeLogsAsync(
        CancellationToken ct = default)
    {
      try
      {
        // Newest merges come first. The retired patient is not included, and the DTO carries only
        // its id.
        var q = _mergeRepo.Query()
            .Include(e => e.SurvivorPatient)
            .Include(e => e.MergedByEmployee)
            .OrderByDescending(e => e.MergedDate);

        var items = await q.ToListAsync(ct);
        return OperationResult<IEnumerable<PatientMergeLogDto>>.Success(
            items.Select(MapMergeToDto));
      }
      catch (Exception ex)
      {
        return OperationResult<IEnumerable<PatientMergeLogDto>>.Failure(ex.Message);
      }
    }

    public async Task<OperationResult<PatientMergeLogDto>> MergePatientsAsync(
        PatientMergeLogDto dto, CancellationToken ct = default)
    {
      try
      {
        // MergedDate is set to the current UTC time, and the two JSON fields are stored exactly as
        // given, without parsing.
        var entity = new PatientMergeLog
        {
          SurvivorPatientId = dto.SurvivorPatientId,
          RetiredPatientId = dto.RetiredPatientId,
          MergedByEmployeeId = dto.MergedByEmployeeId,
          MergedDate = DateTime.UtcNow,
          FieldResolutionsJson = dto.FieldResolutionsJson,
          EntitiesMigratedJson = dto.EntitiesMigratedJson
        };

        var created = await _mergeRepo.AddAsync(entity, ct);
        return OperationResult<PatientMergeLogDto>.Success(MapMergeToDto(created));
      }
      catch (Exception ex)
      {
        return OperationResult<PatientMergeLogDto>.Failure(ex.Message);
      }
    }

    private static DuplicatePatientCandidateDto MapDupToDto(DuplicatePatientCandidate e) =>
        new DuplicatePatientCandidateDto
        {
          Id = e.Id,
          PatientAId = e.PatientAId,
          PatientAName = e.PatientA?.Name,
          PatientBId = e.PatientBId,
          PatientBName = e.PatientB?.Name,
          ConfidenceScore = e.ConfidenceScore,
          MatchingFields = e.MatchingFields,
          Status = e.Status,
          DetectedDate = e.DetectedDate,
          ResolvedDate = e.ResolvedDate
        };

    /// <summary>
    /// The names come out null when the survivor or employee navigation was not loaded, as with the
    /// entity that MergePatientsAsync maps.
    /// </summary>
    private static PatientMergeLogDto MapMergeToDto(PatientMergeLog e) =>
        new PatientMergeLogDto
        {
          Id = e.Id,
          SurvivorPatientId = e.SurvivorPatientId,
          SurvivorPatientName = e.SurvivorPatient?.Name,
          RetiredPatientId = e.RetiredPatientId,
          MergedByEmployeeId = e.MergedByEmployeeId,
          MergedByName = e.MergedByEmployee?.Name,
          MergedDate = e.MergedDate,
          FieldResolutionsJson = e.FieldResolutionsJson,
          EntitiesMigratedJson = e.EntitiesMigratedJson
        };

  }
}
