/*
 * Manages quality measures and the period reports recorded against them, reading and writing each
 * through its own injected repository. Measure methods cover listing, lookup, create, update and
 * delete. Report methods list the reports for one measure and create a new report whose
 * performance rate is computed here. Every public method catches any exception and returns it as a
 * failed OperationResult carrying only the exception message, so callers must check the result
 * rather than expect a throw. Two static helpers turn entities into DTOs for every successful
 * response.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class QualityMeasureService : IQualityMeasureService
{
    /// <summary>
    /// Repositories are held for the service's lifetime; measures and reports are stored separately
    /// and linked only by QualityMeasureId.
    /// </summary>
    private readonly IRepository<QualityMeasure> _measureRepo;
    private readonly IRepository<QualityMeasureReport> _reportRepo;

    public QualityMeasureService(
        IRepository<QualityMeasure> measureRepo,
        IRepository<QualityMeasureReport> reportRepo)
    {
        _measureRepo = measureRepo;
        _reportRepo = reportRepo;
    }

    public async Task<OperationResult<IEnumerable<QualityMeasureDto>>> GetMeasuresAsync(CancellationToken ct = default)
    {
        try
        {
            // Sorting happens in the query, so measures come back alphabetical by Name; mapping
            // runs in memory after the list is loaded.
            var measures = await _measureRepo.Query()
                .OrderBy(e => e.Name)
                .ToListAsync(ct);
            // Select is deferred, so the DTOs are built each time the caller enumerates the
            // result.
            return OperationResult<IEnumerable<QualityMeasureDto>>.Success(measures.Select(MapMeasureToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<QualityMeasureDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<QualityMeasureDto>> GetMeasureByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _measureRepo.GetByIdAsync(id, ct);
            if (entity is null)
            {
                // A missing measure is not an exception: an empty result is built and a not-found
                // error is recorded against it.
                var r = new OperationResult<QualityMeasureDto>();
                r.AddNotFoundError("QualityMeasure");
                return r;
            }
            return OperationResult<QualityMeasureDto>.Success(MapMeasureToDto(entity));
        }
        catch (Exception ex) { return OperationResult<QualityMeasureDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<QualityMeasureDto>> CreateMeasureAsync(QualityMeasureDto dto, CancellationToken ct = default)
    {
        try
        {
            // Id is not copied from the DTO, so whatever Id the caller sends is ignored on create.
            var entity = new QualityMeasure
            {
                Name = dto.Name,
                MeasureCode = dto.MeasureCode ?? string.Empty,
                Description = dto.Description,
                Category = dto.Category,
                NumeratorDescription = dto.NumeratorDescription,
                DenominatorDescription = dto.DenominatorDescription,
                ExclusionCriteria = dto.ExclusionCriteria,
                TargetPercentage = dto.TargetPercentage,
                CqlExpression = dto.CqlExpression,
                EffectiveFrom = dto.EffectiveFrom,
                EffectiveTo = dto.EffectiveTo,
                IsActive = dto.IsActive
            };

            // The returned entity is mapped rather than the local one, so values set during the
            // add are reflected in the response.
            var saved = await _measureRepo.AddAsync(entity, ct);
            return OperationResult<QualityMeasureDto>.Success(MapMeasureToDto(saved));
        }
        catch (Exception ex) { return OperationResult<QualityMeasureDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<QualityMeasureDto>> UpdateMeasureAsync(Guid id, QualityMeasureDto dto, CancellationToken ct = default)
    {
        try
        {
            var entity = await _measureRepo.GetByIdAsync(id, ct);
            if (entity is null)
            {
                var r = new OperationResult<QualityMeasureDto>();
                r.AddNotFoundError("QualityMeasure");
                return r;
            }

            // Every field listed here is overwritten, so a DTO with null fields clears them on the
            // stored measure.
            entity.Name = dto.Name;
            entity.MeasureCode = dto.MeasureCode ?? string.Empty;
            entity.Description = dto.Description;
            entity.Category = dto.Category;
            entity.NumeratorDescription = dto.NumeratorDescription;
            entity.DenominatorDescription = dto.DenominatorDescription;
            entity.ExclusionCriteria = dto.ExclusionCriteria;
            entity.TargetPercentage = dto.TargetPercentage;
            entity.CqlExpression = dto.CqlExpression;
            entity.EffectiveTo = dto.EffectiveTo;
            entity.IsActive = dto.IsActive;
            // ModifiedAt is stamped in UTC on each update.
            entity.ModifiedAt = DateTime.UtcNow;

            await _measureRepo.UpdateAsync(entity, ct);
            // The response maps the in-memory entity as just modified.
            return OperationResult<QualityMeasureDto>.Success(MapMeasureToDto(entity));
        }
        catch (Exception ex) { return OperationResult<QualityMeasureDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteMeasureAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // Whatever the repository does for an unknown id decides the outcome: it succeeds
            // unless the repository throws.
            await _measureRepo.DeleteAsync(id, ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<QualityMeasureReportDto>>> GetReportsAsync(Guid measureId, CancellationToken ct = default)
    {
        try
        {
            // Include loads the parent measure so MapReportToDto can fill QualityMeasureName;
            // newest reporting periods come first.
            var reports = await _reportRepo.Query()
                .Include(e => e.QualityMeasure)
                .Where(e => e.QualityMeasureId == measureId)
                .OrderByDescending(e => e.ReportingPeriodStart)
                .ToListAsync(ct);
            return OperationResult<IEnumerable<QualityMeasureReportDto>>.Success(reports.Select(MapReportToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<QualityMeasureReportDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<QualityMeasureReportDto>> GenerateReportAsync(QualityMeasureReportDto dto, CancellationToken ct = default)
    {
        try
        {
            // Counts are stored as supplied; Exclusions is kept on the report but does not enter
            // the rate below.
            var entity = new QualityMeasureReport
            {
                QualityMeasureId = dto.QualityMeasureId,
                ReportingPeriodStart = dto.ReportingPeriodStart,
                ReportingPeriodEnd = dto.ReportingPeriodEnd,
                Numerator = dto.Numerator,
                Denominator = dto.Denominator,
                Exclusions = dto.Exclusions,
                PerformanceRate = dto.Denominator > 0
                    ? (decimal)dto.Numerator / dto.Denominator * 100m
                    : 0m,
                CalculatedDate = DateTime.UtcNow,
                Notes = dto.Notes
            };

            // CalculatedDate is taken in UTC at creation, so it records when the report was
            // generated, not the period it covers.
            var saved = await _reportRepo.AddAsync(entity, ct);
            return OperationResult<QualityMeasureReportDto>.Success(MapReportToDto(saved));
        }
        catch (Exception ex) { return OperationResult<QualityMeasureReportDto>.Failure(ex.Message); }
    }

    // -------------------------------------------------------------------------
    // Mapping helpers
    // -------------------------------------------------------------------------

    private static QualityMeasureDto MapMeasureToDto(QualityMeasure e) => new()
    {
        Id = e.Id,
        Name = e.Name,
        MeasureCode = e.MeasureCode,
        Description = e.Description,
        Category = e.Category,
        NumeratorDescription = e.NumeratorDescription,
        DenominatorDescription = e.DenominatorDescription,
        ExclusionCriteria = e.ExclusionCriteria,
        TargetPercentage = e.TargetPercentage,
        CqlExpression = e.CqlExpression,
        EffectiveFrom = e.EffectiveFrom,
        EffectiveTo = e.EffectiveTo,
        IsActive = e.IsActive
    };

    /// <summary>
    /// QualityMeasureName is null whenever the QualityMeasure navigation was not loaded, which can
    /// happen for a report that was just added.
    /// </summary>
    private static QualityMeasureReportDto MapReportToDto(QualityMeasureReport e) => new()
    {
        Id = e.Id,
        QualityMeasureId = e.QualityMeasureId,
        QualityMeasureName = e.QualityMeasure?.Name,
        ReportingPeriodStart = e.ReportingPeriodStart,
        ReportingPeriodEnd = e.ReportingPeriodEnd,
        Numerator = e.Numerator,
        Denominator = e.Denominator,
        Exclusions = e.Exclusions,
        PerformanceRate = e.PerformanceRate,
        CalculatedDate = e.CalculatedDate,
        Notes = e.Notes
    };
}
