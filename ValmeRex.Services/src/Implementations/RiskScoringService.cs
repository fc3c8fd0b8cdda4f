/*
 * Serves reads and writes for patient risk scores and for the catalogue of risk factors through
 * two generic repositories, converting between entities and string-typed DTOs. Every public method
 * catches any exception and returns a failed OperationResult carrying the exception message, so
 * callers check the result rather than catching. Enum values travel as member names in the DTOs.
 * They are parsed back with TryParse, with a fallback when the text does not match.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace ValmeRex.Services.Implementations;

public class RiskScoringService : IRiskScoringService
{
    private readonly IRepository<PatientRiskScore> _scoreRepo;
    private readonly IRepository<RiskFactor> _factorRepo;
    private readonly ClinicDbContext _context;

    public RiskScoringService(
        IRepository<PatientRiskScore> scoreRepo,
        IRepository<RiskFactor> factorRepo,
        ClinicDbContext context)
    {
        _scoreRepo = scoreRepo;
        _factorRepo = factorRepo;
        _context = context;
    }

    /// <summary>
    /// Returns the patient's scores newest first; a patient with none gets a successful empty
    /// sequence. The mapping through Select runs when the caller enumerates the result.
    /// </summary>
    public async Task<OperationResult<IEnumerable<PatientRiskScoreDto>>> GetScoresByPatientAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            var scores = await _scoreRepo.Query()
                .Where(s => s.PatientId == patientId)
                .OrderByDescending(s => s.AssessmentDate)
                .ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<PatientRiskScoreDto>>.Success(scores.Select(MapScoreToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<PatientRiskScoreDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<PatientRiskScoreDto>> GetLatestScoreAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            var score = await _scoreRepo.Query()
                .Where(s => s.PatientId == patientId)
                .OrderByDescending(s => s.AssessmentDate)
                .FirstOrDefaultAsync(cancellationToken);

            // Unlike the list query, absence here is reported as a failure with a fixed message
            // rather than as a null value.
            if (score is null)
                return OperationResult<PatientRiskScoreDto>.Failure("No risk score found");

            return OperationResult<PatientRiskScoreDto>.Success(MapScoreToDto(score));
        }
        catch (Exception ex)
        {
            return OperationResult<PatientRiskScoreDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<PatientRiskScoreDto>> CreateScoreAsync(PatientRiskScoreCreateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // AssessmentDate is always the server's local time at creation, since the DTO supplies
            // no date for it. OverallScore is cast from decimal to double for storage and back in
            // MapScoreToDto. A RiskLevel text that TryParse rejects, including null, is stored as
            // Low. TryParse is case-sensitive here, and a member name produced by ToString in
            // MapScoreToDto parses back unchanged. Recommendations and Notes are trimmed and stay
            // null when null.
            var entity = new PatientRiskScore
            {
                PatientId = dto.PatientId,
                AssessedByEmployeeId = dto.AssessedByEmployeeId,
                AssessmentDate = DateTime.Now,
                OverallScore = (double)dto.OverallScore,
                RiskLevel = Enum.TryParse<RiskLevel>(dto.RiskLevel, out var riskLevel) ? riskLevel : RiskLevel.Low,
                FactorsJson = dto.FactorsJson,
                Recommendations = dto.Recommendations?.Trim(),
                NextAssessmentDate = dto.NextAssessmentDate,
                Notes = dto.Notes?.Trim()
            };
            await _scoreRepo.AddAsync(entity, cancellationToken);
            // After AddAsync the score is read back by the Id left on the entity, and the returned
            // DTO is built from that query result rather than from the local object.
            var created = await _scoreRepo.Query().FirstOrDefaultAsync(s => s.Id == entity.Id, cancellationToken);
            return OperationResult<PatientRiskScoreDto>.Success(MapScoreToDto(created!));
        }
        catch (Exception ex)
        {
            return OperationResult<PatientRiskScoreDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteScoreAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // Whether deleting an unknown id fails depends on the repository; any exception it
            // throws becomes a Failure.
            await _scoreRepo.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<RiskFactorDto>>> GetRiskFactorsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Orders by Category, then by Name, so factors are grouped by category with names
            // sorted inside each group.
            var factors = await _factorRepo.Query()
                .OrderBy(f => f.Category)
                .ThenBy(f => f.Name)
                .ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<RiskFactorDto>>.Success(factors.Select(MapFactorToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<RiskFactorDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<RiskFactorDto>> CreateRiskFactorAsync(RiskFactorDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // A null Name makes Trim throw, which the catch turns into a Failure. An unrecognised
            // Category falls back to Other. The returned DTO is mapped from the local entity after
            // AddAsync, so its Id is whatever the repository set during the add.
            var entity = new RiskFactor
            {
                Name = dto.Name.Trim(),
                Category = Enum.TryParse<RiskFactorCategory>(dto.Category, out var cat) ? cat : RiskFactorCategory.Other,
                Weight = dto.Weight,
                Description = dto.Description?.Trim(),
                EvaluationCriteria = dto.EvaluationCriteria,
                IsActive = dto.IsActive
            };
            await _factorRepo.AddAsync(entity, cancellationToken);
            return OperationResult<RiskFactorDto>.Success(MapFactorToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<RiskFactorDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<RiskFactorDto>> UpdateRiskFactorAsync(RiskFactorDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // A missing factor yields a failure before any field is changed or written.
            var entity = await _factorRepo.Query().FirstOrDefaultAsync(f => f.Id == dto.Id, cancellationToken);
            if (entity is null)
                return OperationResult<RiskFactorDto>.Failure("Risk factor not found");

            entity.Name = dto.Name.Trim();
            // Unlike CreateRiskFactorAsync, an unparseable Category keeps the stored category
            // instead of switching to Other. Every other field is overwritten, so a null
            // Description clears it.
            entity.Category = Enum.TryParse<RiskFactorCategory>(dto.Category, out var cat) ? cat : entity.Category;
            entity.Weight = dto.Weight;
            entity.Description = dto.Description?.Trim();
            entity.EvaluationCriteria = dto.EvaluationCriteria;
            entity.IsActive = dto.IsActive;
            await _factorRepo.UpdateAsync(entity, cancellationToken);
            return OperationResult<RiskFactorDto>.Success(MapFactorToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<RiskFactorDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteRiskFactorAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            await _factorRepo.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Patient and AssessedByEmployee are read with null checks, so the names come out null when
    /// those navigations are absent or not loaded. RiskLevel becomes its member name.
    /// </summary>
    private static PatientRiskScoreDto MapScoreToDto(PatientRiskScore s) => new()
    {
        Id = s.Id,
        PatientId = s.PatientId,
        PatientName = s.Patient?.Name,
        AssessedByEmployeeId = s.AssessedByEmployeeId,
        AssessedByName = s.AssessedByEmployee?.Name,
        AssessmentDate = s.AssessmentDate,
        OverallScore = (decimal)s.OverallScore,
        RiskLevel = s.RiskLevel.ToString(),
        FactorsJson = s.FactorsJson,
        Recommendations = s.Recommendations,
        NextAssessmentDate = s.NextAssessmentDate,
        Notes = s.Notes
    };

    /// <summary>
    /// Category is emitted as its member name, the same text CreateRiskFactorAsync and
    /// UpdateRiskFactorAsync parse back.
    /// </summary>
    private static RiskFactorDto MapFactorToDto(RiskFactor f) => new()
    {
        Id = f.Id,
        Name = f.Name,
        Category = f.Category.ToString(),
        Weight = f.Weight,
        Description = f.Description,
        EvaluationCriteria = f.EvaluationCriteria,
        IsActive = f.IsActive
    };
}
