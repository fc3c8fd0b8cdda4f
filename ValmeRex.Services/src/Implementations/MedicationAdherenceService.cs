/*
 * Exposes medication adherence records through OperationResult wrappers, turning each entity into
 * a MedicationAdherenceDto with the shared MapToDto mapper. Reads query the injected repository
 * and return records newest scheduled date first. Writes build or modify entities from a DTO and
 * pass them to the repository. Every public method catches any exception and returns a failure
 * carrying only its message, so callers inspect the result rather than catch.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class MedicationAdherenceService : IMedicationAdherenceService
{
    private readonly IRepository<MedicationAdherence> _repository;

    public MedicationAdherenceService(IRepository<MedicationAdherence> repository)
    {
        _repository = repository;
    }

    public async Task<OperationResult<IEnumerable<MedicationAdherenceDto>>> GetPatientAdherenceAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            var entities = await _repository.Query()
                .Include(e => e.Patient)
                .Where(e => patientId == Guid.Empty || e.PatientId == patientId)
                .OrderByDescending(e => e.ScheduledDate)
                .ToListAsync(ct);

            // The list is already in memory, so the lazy Select mapping runs without further
            // database access.
            return OperationResult<IEnumerable<MedicationAdherenceDto>>.Success(entities.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<MedicationAdherenceDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<MedicationAdherenceDto>> RecordAdherenceAsync(MedicationAdherenceDto dto, CancellationToken ct = default)
    {
        try
        {
            // Id and ModifiedAt are not taken from the DTO; the returned Id is whatever the entity
            // holds after AddAsync.
            var entity = new MedicationAdherence
            {
                PatientId = dto.PatientId,
                MedicationStatementId = dto.MedicationStatementId,
                MedicationName = dto.MedicationName,
                ScheduledDate = dto.ScheduledDate,
                TakenDate = dto.TakenDate,
                WasTaken = dto.WasTaken,
                MissedReason = dto.MissedReason,
                AdherencePercentage = dto.AdherencePercentage,
                Source = dto.Source,
                Notes = dto.Notes
            };
            
            var added = await _repository.AddAsync(entity, ct);
            // Patient is not loaded here, so PatientName is set only if the returned entity
            // already carries that navigation.
            return OperationResult<MedicationAdherenceDto>.Success(MapToDto(added));
        }
        catch (Exception ex)
        {
            return OperationResult<MedicationAdherenceDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<MedicationAdherenceDto>> UpdateAdherenceAsync(Guid id, MedicationAdherenceDto dto, CancellationToken ct = default)
    {
        try
        {
            var entity = await _repository.GetByIdAsync(id, ct);
            // An unknown id yields a not-found error instead of the exception-message failure used
            // elsewhere.
            if (entity == null)
            {
                var notFound = new OperationResult<MedicationAdherenceDto>();
                notFound.AddNotFoundError("MedicationAdherence");
                return notFound;
            }
            
            // Only outcome fields change; patient, medication statement, medication name and
            // scheduled date stay as stored, even if the DTO differs.
            entity.WasTaken = dto.WasTaken;
            entity.TakenDate = dto.TakenDate;
            entity.MissedReason = dto.MissedReason;
            entity.AdherencePercentage = dto.AdherencePercentage;
            entity.Source = dto.Source;
            entity.Notes = dto.Notes;
            // The UTC timestamp is set before UpdateAsync so it is saved with the other changes.
            entity.ModifiedAt = DateTime.UtcNow;

            await _repository.UpdateAsync(entity, ct);
            return OperationResult<MedicationAdherenceDto>.Success(MapToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<MedicationAdherenceDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteAdherenceAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // Success is reported whenever DeleteAsync returns without throwing.
            await _repository.DeleteAsync(id, ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    // ── Mapper ──

    private static MedicationAdherenceDto MapToDto(MedicationAdherence e) => new()
    {
        Id = e.Id,
        PatientId = e.PatientId,
        PatientName = e.Patient?.Name,
        MedicationStatementId = e.MedicationStatementId,
        MedicationName = e.MedicationName,
        ScheduledDate = e.ScheduledDate,
        TakenDate = e.TakenDate,
        WasTaken = e.WasTaken,
        MissedReason = e.MissedReason,
        AdherencePercentage = e.AdherencePercentage,
        Source = e.Source,
        Notes = e.Notes
    };
}
