/*
 * Lists, reads, creates, updates and deletes the clinical conditions recorded for patients,
 * mapping repository entities to DTOs inside OperationResult wrappers. Both read methods go
 * through Query() with the patient and the recording employee included, so the DTO carries both
 * names. Updates fetch the entity by key with GetByIdAsync, and creates map the entity that
 * AddAsync returns. Condition codes are trimmed on both create and update, and a null code is
 * stored as an empty string. Every method turns any exception into a Failure result that carries
 * the exception message.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class PatientConditionService : IPatientConditionService
{
    private readonly IRepository<PatientCondition> _repository;

    public PatientConditionService(IRepository<PatientCondition> repository)
    {
        _repository = repository;
    }

    public async Task<OperationResult<IEnumerable<PatientConditionDto>>> GetPatientConditionsAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Results are ordered newest first by RecordedDate. A patient with no conditions gets
            // a successful empty sequence, not a not-found error.
            var entities = await _repository.Query()
                .Include(e => e.Patient).Include(e => e.RecordedByEmployee)
                .Where(e => e.PatientId == patientId).OrderByDescending(e => e.RecordedDate).ToListAsync(ct);
            // Select over the materialised list is deferred, so MapToDto runs each time the
            // returned sequence is enumerated, not at this line.
            return OperationResult<IEnumerable<PatientConditionDto>>.Success(entities.Select(MapToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PatientConditionDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PatientConditionDto>> GetConditionByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // This uses the same includes as the list query, so PatientName and RecordedByName are
            // filled for a found record.
            var entity = await _repository.Query().Include(x => x.Patient).Include(x => x.RecordedByEmployee).FirstOrDefaultAsync(x => x.Id == id, ct);
            if (entity == null)
            {
                var notFound = new OperationResult<PatientConditionDto>();
                notFound.AddNotFoundError("PatientCondition");
                return notFound;
            }
            return OperationResult<PatientConditionDto>.Success(MapToDto(entity));
        }
        catch (Exception ex) { return OperationResult<PatientConditionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PatientConditionDto>> CreateConditionAsync(PatientConditionDto dto, CancellationToken ct = default)
    {
        try
        {
            // ConditionCode is trimmed, so " ABC " is stored as "ABC", and a null code becomes an
            // empty string. A RecordedDate equal to default(DateTime), meaning unset, is replaced
            // by the current UTC time, while any other value is kept as given.
            var entity = new PatientCondition
            {
                PatientId = dto.PatientId,
                RecordedByEmployeeId = dto.RecordedByEmployeeId,
                ConditionCode = dto.ConditionCode?.Trim() ?? string.Empty,
                ConditionName = dto.ConditionName,
                Category = dto.Category,
                ClinicalStatus = dto.ClinicalStatus,
                VerificationStatus = dto.VerificationStatus,
                Severity = dto.Severity,
                BodySite = dto.BodySite,
                OnsetDate = dto.OnsetDate,
                AbatementDate = dto.AbatementDate,
                RecordedDate = dto.RecordedDate == default ? DateTime.UtcNow : dto.RecordedDate,
                Notes = dto.Notes,
                ChronicId = dto.ChronicId
            };
            // Navigations are not included on this path, so PatientName and RecordedByName in the
            // returned DTO may be null.
            var result = await _repository.AddAsync(entity, ct);
            return OperationResult<PatientConditionDto>.Success(MapToDto(result));
        }
        catch (Exception ex) { return OperationResult<PatientConditionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PatientConditionDto>> UpdateConditionAsync(Guid id, PatientConditionDto dto, CancellationToken ct = default)
    {
        try
        {
            // GetByIdAsync is used here instead of Query().Include, so the name fields in the
            // returned DTO depend on navigations this method does not load.
            var entity = await _repository.GetByIdAsync(id, ct);
            if (entity == null)
            {
                var notFound = new OperationResult<PatientConditionDto>();
                notFound.AddNotFoundError("PatientCondition");
                return notFound;
            }
            // An update copies the same fields as create except PatientId, RecordedByEmployeeId
            // and RecordedDate, which keep their stored values. The same trim and null-to-empty
            // rule applies to the code.
            entity.ConditionCode = dto.ConditionCode?.Trim() ?? string.Empty;
            entity.ConditionName = dto.ConditionName;
            entity.Category = dto.Category;
            entity.ClinicalStatus = dto.ClinicalStatus;
            entity.VerificationStatus = dto.VerificationStatus;
            entity.Severity = dto.Severity;
            entity.BodySite = dto.BodySite;
            entity.OnsetDate = dto.OnsetDate;
            entity.AbatementDate = dto.AbatementDate;
            entity.Notes = dto.Notes;
            entity.ChronicId = dto.ChronicId;
            // ModifiedAt is set in UTC just before the entity is saved.
            entity.ModifiedAt = DateTime.UtcNow;
            await _repository.UpdateAsync(entity, ct);
            return OperationResult<PatientConditionDto>.Success(MapToDto(entity));
        }
        catch (Exception ex) { return OperationResult<PatientConditionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteConditionAsync(Guid id, CancellationToken ct = default)
    {
        // Unlike the other methods, this one does no lookup first. For an unknown id the outcome
        // rests on DeleteAsync: if it returns, Success is reported, and if it throws, the
        // exception becomes a Failure.
        try { await _repository.DeleteAsync(id, ct); return OperationResult.Success(); }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Both names come through null-conditional access, so each is null whenever its navigation was
    /// not loaded.
    /// </summary>
    private static PatientConditionDto MapToDto(PatientCondition e) => new()
    {
        Id = e.Id, PatientId = e.PatientId, PatientName = e.Patient?.Name,
        RecordedByEmployeeId = e.RecordedByEmployeeId, RecordedByName = e.RecordedByEmployee?.Name,
        ConditionCode = e.ConditionCode, ConditionName = e.ConditionName,
        Category = e.Category, ClinicalStatus = e.ClinicalStatus, VerificationStatus = e.VerificationStatus,
        Severity = e.Severity, BodySite = e.BodySite, OnsetDate = e.OnsetDate,
        AbatementDate = e.AbatementDate, RecordedDate = e.RecordedDate, Notes = e.Notes, ChronicId = e.ChronicId
    };
}
