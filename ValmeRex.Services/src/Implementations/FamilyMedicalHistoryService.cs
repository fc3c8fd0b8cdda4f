/*
 * Creates, reads, updates and deletes family medical history entries through a generic repository,
 * mapping each entity to a DTO. Every method catches any exception and returns it as a failed
 * result carrying the exception message, so errors never propagate to the caller. The read methods
 * include the patient and the recording employee so that MapToDto can fill in their names. After a
 * create or update, those names depend on whether the repository loaded the navigations.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class FamilyMedicalHistoryService : IFamilyMedicalHistoryService
{
    private readonly IRepository<FamilyMedicalHistory> _repository;

    public FamilyMedicalHistoryService(IRepository<FamilyMedicalHistory> repository)
    {
        _repository = repository;
    }

    public async Task<OperationResult<IEnumerable<FamilyMedicalHistoryDto>>> GetPatientFamilyHistoryAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // An unknown patient id gives a successful empty list, not a not-found error.
            var items = await _repository.Query()
                .Include(e => e.Patient)
                .Include(e => e.RecordedByEmployee)
                .Where(e => e.PatientId == patientId)
                .OrderBy(e => e.Relationship)
                .ToListAsync(ct);

            // Select is deferred, so the list is already loaded but the DTOs are built each time
            // the returned sequence is enumerated.
            return OperationResult<IEnumerable<FamilyMedicalHistoryDto>>.Success(items.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<FamilyMedicalHistoryDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<FamilyMedicalHistoryDto>> GetFamilyHistoryByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _repository.Query()
                .Include(x => x.Patient)
                .Include(x => x.RecordedByEmployee)
                .FirstOrDefaultAsync(x => x.Id == id, ct);

            // A missing entry comes back as a not-found error added to an empty result, not as a
            // Failure built from a message.
            if (entity is null)
            {
                var result = new OperationResult<FamilyMedicalHistoryDto>();
                result.AddNotFoundError("FamilyMedicalHistory");
                return result;
            }

            return OperationResult<FamilyMedicalHistoryDto>.Success(MapToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<FamilyMedicalHistoryDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<FamilyMedicalHistoryDto>> CreateFamilyHistoryAsync(FamilyMedicalHistoryDto dto, CancellationToken ct = default)
    {
        try
        {
            // Whitespace is trimmed from the condition code and a null code is stored as empty, so
            // " ABC " becomes "ABC". Patient and recorder are set only here, because the update
            // does not change them.
            var entity = new FamilyMedicalHistory
            {
                PatientId = dto.PatientId,
                RecordedByEmployeeId = dto.RecordedByEmployeeId,
                Relationship = dto.Relationship,
                RelativeName = dto.RelativeName,
                RelativeSex = dto.RelativeSex,
                RelativeAgeAtOnset = dto.RelativeAgeAtOnset,
                IsDeceased = dto.IsDeceased,
                AgeAtDeath = dto.AgeAtDeath,
                CauseOfDeath = dto.CauseOfDeath,
                ConditionCode = dto.ConditionCode?.Trim() ?? string.Empty,
                ConditionName = dto.ConditionName,
                Outcome = dto.Outcome,
                Notes = dto.Notes,
            };

            // The DTO is mapped from the entity the repository returns, so any values it sets,
            // such as the Id, appear in the result.
            var created = await _repository.AddAsync(entity, ct);
            return OperationResult<FamilyMedicalHistoryDto>.Success(MapToDto(created));
        }
        catch (Exception ex)
        {
            return OperationResult<FamilyMedicalHistoryDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<FamilyMedicalHistoryDto>> UpdateFamilyHistoryAsync(Guid id, FamilyMedicalHistoryDto dto, CancellationToken ct = default)
    {
        try
        {
            // GetByIdAsync loads no navigations here, so the returned patient and recorder names
            // may be null.
            var entity = await _repository.GetByIdAsync(id, ct);
            if (entity is null)
            {
                var result = new OperationResult<FamilyMedicalHistoryDto>();
                result.AddNotFoundError("FamilyMedicalHistory");
                return result;
            }

            // Every editable field is overwritten from the DTO, so a null in the DTO clears the
            // stored value rather than keeping it.
            entity.Relationship = dto.Relationship;
            entity.RelativeName = dto.RelativeName;
            entity.RelativeSex = dto.RelativeSex;
            entity.RelativeAgeAtOnset = dto.RelativeAgeAtOnset;
            entity.IsDeceased = dto.IsDeceased;
            entity.AgeAtDeath = dto.AgeAtDeath;
            entity.CauseOfDeath = dto.CauseOfDeath;
            entity.ConditionCode = dto.ConditionCode?.Trim() ?? string.Empty;
            entity.ConditionName = dto.ConditionName;
            entity.Outcome = dto.Outcome;
            entity.Notes = dto.Notes;
            // ModifiedAt is read from the system clock directly, not from an injected clock.
            entity.ModifiedAt = DateTime.UtcNow;

            await _repository.UpdateAsync(entity, ct);
            return OperationResult<FamilyMedicalHistoryDto>.Success(MapToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<FamilyMedicalHistoryDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteFamilyHistoryAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // Existence is not checked here, so what happens for an unknown id is up to
            // DeleteAsync; any exception it throws becomes a failure.
            await _repository.DeleteAsync(id, ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// The null-conditional reads give null names when Patient or RecordedByEmployee was not
    /// loaded, instead of throwing.
    /// </summary>
    private static FamilyMedicalHistoryDto MapToDto(FamilyMedicalHistory e) => new()
    {
        Id = e.Id,
        PatientId = e.PatientId,
        PatientName = e.Patient?.Name,
        RecordedByEmployeeId = e.RecordedByEmployeeId,
        RecordedByName = e.RecordedByEmployee?.Name,
        Relationship = e.Relationship,
        RelativeName = e.RelativeName,
        RelativeSex = e.RelativeSex,
        RelativeAgeAtOnset = e.RelativeAgeAtOnset,
        IsDeceased = e.IsDeceased,
        AgeAtDeath = e.AgeAtDeath,
        CauseOfDeath = e.CauseOfDeath,
        ConditionCode = e.ConditionCode,
        ConditionName = e.ConditionName,
        Outcome = e.Outcome,
        Notes = e.Notes,
    };
}
