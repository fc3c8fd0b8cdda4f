/*
 * Stores and reads medication statements through one repository and turns each entity into a DTO
 * with a single mapper. Reads include the patient, medication and recorder navigations so the
 * mapper can fill display names. Create and update return a DTO built from the entity they saved,
 * so the names in it depend on what that entity has loaded. Create fills defaults for a missing
 * name and assertion date. Update looks the row up and overwrites fields in place, while delete
 * hands the id straight to the repository.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Keeps patient-reported medication statements. All exceptions, cancellation included, come back
/// as a Failure holding just the message.
/// </summary>
public class MedicationStatementService : IMedicationStatementService
{
    /// <summary>
    /// The only dependency. Each method makes its own query or call on it, and the class keeps no
    /// other state between calls.
    /// </summary>
    private readonly IRepository<MedicationStatement> _repository;

    public MedicationStatementService(IRepository<MedicationStatement> repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// Passing Guid.Empty as patientId removes the filter, so statements for every patient come
    /// back. Any other id returns only that patient's rows, or an empty successful list when none
    /// match.
    /// </summary>
    public async Task<OperationResult<IEnumerable<MedicationStatementDto>>> GetPatientStatementsAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Newest assertion first. The three navigations are included so the DTO can show the
            // patient, medication and recorder names.
            var entities = await _repository.Query()
                .Include(e => e.Patient)
                .Include(e => e.Medication)
                .Include(e => e.RecordedByEmployee)
                .Where(e => patientId == Guid.Empty || e.PatientId == patientId)
                .OrderByDescending(e => e.DateAsserted)
                .ToListAsync(ct);

            return OperationResult<IEnumerable<MedicationStatementDto>>.Success(entities.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<MedicationStatementDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Uses the same three includes as the list query, so the mapper can fill PatientName,
    /// RecordedByName and the catalogue medication name in place of the free-text one.
    /// </summary>
    public async Task<OperationResult<MedicationStatementDto>> GetStatementByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _repository.Query()
                .Include(x => x.Patient)
                .Include(x => x.Medication)
                .Include(x => x.RecordedByEmployee)
                .FirstOrDefaultAsync(x => x.Id == id, ct);
                
            // A missing id is reported through AddNotFoundError on a fresh result, not through
            // Failure with an exception message.
            if (entity is null)
            {
                var notFound = new OperationResult<MedicationStatementDto>();
                notFound.AddNotFoundError("MedicationStatement");
                return notFound;
            }
            
            return OperationResult<MedicationStatementDto>.Success(MapToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<MedicationStatementDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Id and ModifiedAt are not copied from the dto, so the entity and repository decide them; the
    /// result maps whatever AddAsync hands back.
    /// </summary>
    public async Task<OperationResult<MedicationStatementDto>> CreateStatementAsync(MedicationStatementDto dto, CancellationToken ct = default)
    {
        try
        {
            // A null MedicationName is stored as an empty string. A DateAsserted left at its
            // default DateTime value is replaced with the current UTC time, and any other value is
            // kept exactly as sent.
            var entity = new MedicationStatement
            {
                PatientId = dto.PatientId,
                MedicationId = dto.MedicationId,
                RecordedByEmployeeId = dto.RecordedByEmployeeId,
                Status = dto.Status,
                MedicationName = dto.MedicationName ?? string.Empty,
                Dosage = dto.Dosage,
                Frequency = dto.Frequency,
                Route = dto.Route,
                EffectiveStart = dto.EffectiveStart,
                EffectiveEnd = dto.EffectiveEnd,
                DateAsserted = dto.DateAsserted == default ? DateTime.UtcNow : dto.DateAsserted,
                InformationSource = dto.InformationSource,
                ReasonForUse = dto.ReasonForUse,
                Notes = dto.Notes
            };
            
            var added = await _repository.AddAsync(entity, ct);
            // No navigations are loaded here, so PatientName, RecordedByName and the catalogue
            // name depend on what AddAsync returns; MedicationName otherwise falls back to the
            // stored free text.
            return OperationResult<MedicationStatementDto>.Success(MapToDto(added));
        }
        catch (Exception ex)
        {
            return OperationResult<MedicationStatementDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<MedicationStatementDto>> UpdateStatementAsync(Guid id, MedicationStatementDto dto, CancellationToken ct = default)
    {
        try
        {
            // No navigations are included here, so names in the returned DTO depend on what the
            // repository loads. MedicationName falls back to the free-text value.
            var entity = await _repository.GetByIdAsync(id, ct);
            if (entity == null)
            {
                var notFound = new OperationResult<MedicationStatementDto>();
                notFound.AddNotFoundError("MedicationStatement");
                return notFound;
            }
            
            entity.Status = dto.Status;
            // A null name keeps the existing one, while every other field here is overwritten even
            // with null. PatientId, MedicationId, RecordedByEmployeeId, EffectiveStart and
            // DateAsserted are never changed by an update.
            entity.MedicationName = dto.MedicationName ?? entity.MedicationName;
            entity.Dosage = dto.Dosage;
            entity.Frequency = dto.Frequency;
            entity.Route = dto.Route;
            entity.EffectiveEnd = dto.EffectiveEnd;
            entity.InformationSource = dto.InformationSource;
            entity.ReasonForUse = dto.ReasonForUse;
            entity.Notes = dto.Notes;
            // The service stamps ModifiedAt itself in UTC before saving.
            entity.ModifiedAt = DateTime.UtcNow;

            await _repository.UpdateAsync(entity, ct);
            // Maps the entity after saving, so the result shows the merged values. For example, a
            // dto with a null MedicationName returns the previous name, unless Medication is
            // loaded and supplies its own.
            return OperationResult<MedicationStatementDto>.Success(MapToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<MedicationStatementDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteStatementAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // Success only means DeleteAsync did not throw. No existence check is made, unlike
            // update.
            await _repository.DeleteAsync(id, ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    // ── Mapper ──

    private static MedicationStatementDto MapToDto(MedicationStatement e) => new()
    {
        Id = e.Id,
        PatientId = e.PatientId,
        PatientName = e.Patient?.Name,
        MedicationId = e.MedicationId,
        MedicationName = e.Medication?.Name ?? e.MedicationName,
        RecordedByEmployeeId = e.RecordedByEmployeeId,
        RecordedByName = e.RecordedByEmployee?.Name,
        Status = e.Status,
        Dosage = e.Dosage,
        Frequency = e.Frequency,
        Route = e.Route,
        EffectiveStart = e.EffectiveStart,
        EffectiveEnd = e.EffectiveEnd,
        DateAsserted = e.DateAsserted,
        InformationSource = e.InformationSource,
        ReasonForUse = e.ReasonForUse,
        Notes = e.Notes
    };
}
