/*
 * Stores prediction model definitions and the per-patient prediction results recorded against
 * them, through two injected repositories. Models are created, listed by name and deleted. Results
 * are recorded from caller-supplied values and read back per patient, newest first, with model and
 * patient names filled in through eager loading. Every public method catches any exception,
 * including cancellation, and returns it as a failed OperationResult that carries only the
 * message.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class PredictionService : IPredictionService
{
    private readonly IRepository<PredictionModel> _modelRepo;
    private readonly IRepository<PredictionResult> _resultRepo;

    public PredictionService(IRepository<PredictionModel> modelRepo, IRepository<PredictionResult> resultRepo)
    {
        _modelRepo = modelRepo;
        _resultRepo = resultRepo;
    }

    public async Task<OperationResult<IEnumerable<PredictionModelDto>>> GetModelsAsync(CancellationToken ct = default)
    {
        try
        {
            // Inactive models are listed too, since no IsActive filter is applied.
            var list = await _modelRepo.Query().OrderBy(e => e.Name).ToListAsync(ct);
            return OperationResult<IEnumerable<PredictionModelDto>>.Success(list.Select(MapModelToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PredictionModelDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PredictionModelDto>> CreateModelAsync(PredictionModelDto dto, CancellationToken ct = default)
    {
        try
        {
            // A blank or whitespace ModelType falls back to "NoShow", so " " becomes "NoShow", and
            // an unset TrainedDate becomes the current UTC time. Accuracy, Precision, Recall and
            // the other fields are copied as given.
            var entity = new PredictionModel
            {
                Name = dto.Name, ModelType = string.IsNullOrWhiteSpace(dto.ModelType) ? "NoShow" : dto.ModelType, 
                Version = dto.Version, IsActive = dto.IsActive, Accuracy = dto.Accuracy, 
                Precision = dto.Precision, Recall = dto.Recall, Features = dto.Features,
                ModelPath = dto.ModelPath, TrainedDate = dto.TrainedDate == default ? DateTime.UtcNow : dto.TrainedDate
            };
            var created = await _modelRepo.AddAsync(entity, ct);
            return OperationResult<PredictionModelDto>.Success(MapModelToDto(created));
        }
        catch (Exception ex) { return OperationResult<PredictionModelDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteModelAsync(Guid id, CancellationToken ct = default)
    {
        // Any exception that DeleteAsync throws becomes a failure carrying its message. Nothing
        // else is checked before the call.
        try { await _modelRepo.DeleteAsync(id, ct); return OperationResult.Success(); }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<PredictionResultDto>>> GetPatientPredictionsAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Both navigations are included so MapResultToDto can fill PredictionModelName and
            // PatientName. An unknown patient id gives an empty successful list.
            var list = await _resultRepo.Query()
                .Include(e => e.PredictionModel)
                .Include(e => e.Patient)
                .Where(e => e.PatientId == patientId)
                .OrderByDescending(e => e.PredictionDate)
                .ToListAsync(ct);
            return OperationResult<IEnumerable<PredictionResultDto>>.Success(list.Select(MapResultToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PredictionResultDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PredictionResultDto>> RunPredictionAsync(PredictionResultDto dto, CancellationToken ct = default)
    {
        try
        {
            // No model is evaluated here. The probability, risk level and feature values come from
            // the caller and are stored as given, PredictionDate is stamped now in UTC, and
            // ActualOutcome is not taken from the DTO.
            var entity = new PredictionResult
            {
                PredictionModelId = dto.PredictionModelId, PatientId = dto.PatientId,
                PredictionType = dto.PredictionType, PredictedProbability = dto.PredictedProbability,
                RiskLevel = dto.RiskLevel, FeatureValuesJson = dto.FeatureValuesJson,
                PredictionDate = DateTime.UtcNow
            };
            var created = await _resultRepo.AddAsync(entity, ct);
            // Nothing loads the model or patient on the created entity, so the two names in the
            // returned DTO may be null.
            return OperationResult<PredictionResultDto>.Success(MapResultToDto(created));
        }
        catch (Exception ex) { return OperationResult<PredictionResultDto>.Failure(ex.Message); }
    }

    private static PredictionModelDto MapModelToDto(PredictionModel e) => new()
    {
        Id = e.Id, Name = e.Name, ModelType = e.ModelType, Version = e.Version, 
        IsActive = e.IsActive, Accuracy = e.Accuracy, Precision = e.Precision, Recall = e.Recall,
        Features = e.Features, ModelPath = e.ModelPath, TrainedDate = e.TrainedDate
    };

    /// <summary>
    /// ActualOutcome is copied out even though this service never writes it.
    /// </summary>
    private static PredictionResultDto MapResultToDto(PredictionResult e) => new()
    {
        Id = e.Id, PredictionModelId = e.PredictionModelId, PredictionModelName = e.PredictionModel?.Name,
        PatientId = e.PatientId, PatientName = e.Patient?.Name, PredictionType = e.PredictionType,
        PredictedProbability = e.PredictedProbability, RiskLevel = e.RiskLevel, 
        FeatureValuesJson = e.FeatureValuesJson, PredictionDate = e.PredictionDate, ActualOutcome = e.ActualOutcome
    };
}
