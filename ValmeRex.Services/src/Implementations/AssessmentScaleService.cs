/*
 * Manages assessment scale definitions and the scored results recorded against them, using the
 * injected ServerDbContext. Definitions are soft-deleted by clearing IsActive, so existing results
 * can still load their scale, while results are removed outright. The result read methods load
 * Patient and ScaleDefinition with each result so MapResult can fill in the patient and scale
 * names. Every public method catches exceptions and returns them as a failed OperationResult
 * carrying the exception message instead of throwing.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class AssessmentScaleService : IAssessmentScaleService
{
    private readonly ServerDbContext _context;

    public AssessmentScaleService(ServerDbContext context)
    {
        _context = context;
    }

    public async Task<OperationResult<IEnumerable<AssessmentScaleDefinitionDto>>> GetScaleDefinitionsAsync(
        string? category = null, CancellationToken ct = default)
    {
        try
        {
            var query = _context.Set<AssessmentScaleDefinition>().AsQueryable();

            // A null or empty category means no category filter; either way only active scales are
            // returned, sorted by name.
            if (!string.IsNullOrEmpty(category))
                query = query.Where(s => s.Category == category);

            var scales = await query.Where(s => s.IsActive)
                .OrderBy(s => s.Name)
                .ToListAsync(ct);

            // The list is already loaded, so mapping runs in memory; no matches gives a successful
            // empty sequence.
            return OperationResult<IEnumerable<AssessmentScaleDefinitionDto>>.Success(
                scales.Select(MapDefinition));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<AssessmentScaleDefinitionDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<AssessmentScaleDefinitionDto>> GetScaleDefinitionByIdAsync(
        Guid id, CancellationToken ct = default)
    {
        try
        {
            // FindAsync does not check IsActive, so a soft-deleted scale is still returned here by
            // id.
            var scale = await _context.Set<AssessmentScaleDefinition>().FindAsync([id], ct);
            if (scale == null)
                return OperationResult<AssessmentScaleDefinitionDto>.Failure("Scale definition not found.");

            return OperationResult<AssessmentScaleDefinitionDto>.Success(MapDefinition(scale));
        }
        catch (Exception ex)
        {
            return OperationResult<AssessmentScaleDefinitionDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<AssessmentScaleDefinitionDto>> CreateScaleDefinitionAsync(
        AssessmentScaleDefinitionDto dto, CancellationToken ct = default)
    {
        try
        {
            // IsActive is always set to true on create, whatever the DTO holds; the DTO's Id is
            // not copied.
            var scale = new AssessmentScaleDefinition
            {
                Name = dto.Name,
                Description = dto.Description,
                Category = dto.Category,
                QuestionsJson = dto.QuestionsJson,
                ScoringJson = dto.ScoringJson,
                MaxScore = dto.MaxScore,
                IsActive = true
            };

            _context.Set<AssessmentScaleDefinition>().Add(scale);
            await _context.SaveChangesAsync(ct);

            // Mapped after saving, so the returned DTO carries the entity as it stands once
            // persisted, including its Id.
            return OperationResult<AssessmentScaleDefinitionDto>.Success(MapDefinition(scale));
        }
        catch (Exception ex)
        {
            return OperationResult<AssessmentScaleDefinitionDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<AssessmentScaleDefinitionDto>> UpdateScaleDefinitionAsync(
        AssessmentScaleDefinitionDto dto, CancellationToken ct = default)
    {
        try
        {
            var scale = await _context.Set<AssessmentScaleDefinition>().FindAsync([dto.Id], ct);
            if (scale == null)
                return OperationResult<AssessmentScaleDefinitionDto>.Failure("Scale not found.");

            // Every editable field is overwritten from the DTO, including IsActive, so an update
            // can reactivate a soft-deleted scale or deactivate one.
            scale.Name = dto.Name;
            scale.Description = dto.Description;
            scale.Category = dto.Category;
            scale.QuestionsJson = dto.QuestionsJson;
            scale.ScoringJson = dto.ScoringJson;
            scale.MaxScore = dto.MaxScore;
            scale.IsActive = dto.IsActive;
            scale.ModifiedAt = DateTime.UtcNow;

            // The entity came from FindAsync and is tracked, so change tracking picks up the
            // assignments above without an explicit Update call.
            await _context.SaveChangesAsync(ct);
            return OperationResult<AssessmentScaleDefinitionDto>.Success(MapDefinition(scale));
        }
        catch (Exception ex)
        {
            return OperationResult<AssessmentScaleDefinitionDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteScaleDefinitionAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var scale = await _context.Set<AssessmentScaleDefinition>().FindAsync([id], ct);
            // A missing scale is reported through AddNotFoundError rather than a plain Failure
            // message, unlike the get and update methods.
            if (scale == null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("AssessmentScaleDefinition");
                return notFound;
            }

            // Soft delete
            scale.IsActive = false;
            scale.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);

            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<AssessmentResultDto>>> GetResultsByPatientAsync(
        Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Patient and ScaleDefinition are included so MapResult can read their names; results
            // come back newest assessment first.
            var results = await _context.Set<AssessmentResult>()
                .Include(r => r.Patient)
                .Include(r => r.ScaleDefinition)
                .Where(r => r.PatientId == patientId)
                .OrderByDescending(r => r.AssessmentDate)
                .ToListAsync(ct);

            return OperationResult<IEnumerable<AssessmentResultDto>>.Success(
                results.Select(MapResult));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<AssessmentResultDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<AssessmentResultDto>>> GetResultsByScaleAsync(
        Guid scaleId, Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Both ids must match, giving one patient's history on a single scale, newest first.
            var results = await _context.Set<AssessmentResult>()
                .Include(r => r.Patient)
                .Include(r => r.ScaleDefinition)
                .Where(r => r.PatientId == patientId && r.ScaleDefinitionId == scaleId)
                .OrderByDescending(r => r.AssessmentDate)
                .ToListAsync(ct);

            return OperationResult<IEnumerable<AssessmentResultDto>>.Success(
                results.Select(MapResult));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<AssessmentResultDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<AssessmentResultDto>> CreateResultAsync(
        AssessmentResultCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // The scale must exist but may be inactive; the patient id is not looked up here.
            var scale = await _context.Set<AssessmentScaleDefinition>()
                .FindAsync([dto.ScaleDefinitionId], ct);

            if (scale == null)
                return OperationResult<AssessmentResultDto>.Failure("Scale definition not found.");

            // AssessmentDate is the server's UTC time, not a value from the DTO, and MaxScore is
            // copied from the scale now, so later edits to the scale do not change stored results.
            // TotalScore and SeverityLabel are stored as given.
            var result = new AssessmentResult
            {
                PatientId = dto.PatientId,
                ScaleDefinitionId = dto.ScaleDefinitionId,
                ExaminationId = dto.ExaminationId,
                AssessmentDate = DateTime.UtcNow,
                AnswersJson = dto.AnswersJson,
                TotalScore = dto.TotalScore,
                MaxScore = scale.MaxScore,
                SeverityLabel = dto.SeverityLabel,
                ClinicalNotes = dto.ClinicalNotes
            };

            _context.Set<AssessmentResult>().Add(result);
            await _context.SaveChangesAsync(ct);

            // Reloaded with includes so the returned DTO has the patient and scale names;
            // FirstAsync throws if the row is gone, which the catch turns into a failure.
            var created = await _context.Set<AssessmentResult>()
                .Include(r => r.Patient)
                .Include(r => r.ScaleDefinition)
                .FirstAsync(r => r.Id == result.Id, ct);

            return OperationResult<AssessmentResultDto>.Success(MapResult(created));
        }
        catch (Exception ex)
        {
            return OperationResult<AssessmentResultDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteResultAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var result = await _context.Set<AssessmentResult>().FindAsync([id], ct);
            if (result == null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("AssessmentResult");
                return notFound;
            }

            // Results are deleted outright, unlike scale definitions.
            _context.Set<AssessmentResult>().Remove(result);
            await _context.SaveChangesAsync(ct);

            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    private static AssessmentScaleDefinitionDto MapDefinition(AssessmentScaleDefinition s) => new()
    {
        Id = s.Id,
        Name = s.Name,
        Description = s.Description,
        Category = s.Category,
        QuestionsJson = s.QuestionsJson,
        ScoringJson = s.ScoringJson,
        MaxScore = s.MaxScore,
        IsActive = s.IsActive
    };

    /// <summary>
    /// If a navigation is not loaded, the names fall back to empty strings and ScaleCategory to
    /// null.
    /// </summary>
    private static AssessmentResultDto MapResult(AssessmentResult r) => new()
    {
        Id = r.Id,
        PatientId = r.PatientId,
        PatientName = r.Patient?.Name ?? "",
        ScaleDefinitionId = r.ScaleDefinitionId,
        ScaleName = r.ScaleDefinition?.Name ?? "",
        ScaleCategory = r.ScaleDefinition?.Category,
        AssessmentDate = r.AssessmentDate,
        AnswersJson = r.AnswersJson,
        TotalScore = r.TotalScore,
        MaxScore = r.MaxScore,
        SeverityLabel = r.SeverityLabel,
        ClinicalNotes = r.ClinicalNotes
    };
}
