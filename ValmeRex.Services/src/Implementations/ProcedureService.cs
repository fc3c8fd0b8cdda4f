/*
 * Stores and edits procedure records for patients through one repository and returns them as DTOs.
 * Status travels as a string in the DTO. It is parsed into the ProcedureStatus enum on the way in
 * and turned back into text with ToString on the way out. Reads load the patient, surgeon and room
 * so the DTO can show their names. Any exception, in reads or writes, becomes a failed
 * OperationResult with its message.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class ProcedureService : IProcedureService
{
    private readonly IRepository<ProcedureRecord> _repository;

    public ProcedureService(IRepository<ProcedureRecord> repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// Returns all procedures for one patient, latest scheduled date first. A patient with none
    /// gives a successful empty sequence.
    /// </summary>
    public async Task<OperationResult<IEnumerable<ProcedureRecordDto>>> GetPatientProceduresAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            var items = await _repository.Query()
                .Include(p => p.Patient)
                .Include(p => p.PrimarySurgeon)
                .Include(p => p.Room)
                .Where(p => p.PatientId == patientId)
                .OrderByDescending(p => p.ScheduledDate)
                .ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<ProcedureRecordDto>>.Success(items.Select(MapProcedureToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<ProcedureRecordDto>>.Failure(ex.Message); }
    }

    /// <summary>
    /// A missing id is reported as a not-found error on the result, not as an exception or a null
    /// DTO.
    /// </summary>
    public async Task<OperationResult<ProcedureRecordDto>> GetProcedureByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var item = await _repository.Query()
                .Include(x => x.Patient)
                .Include(x => x.PrimarySurgeon)
                .Include(x => x.Room)
                .FirstOrDefaultAsync(x => x.Id == id, cancellationToken);

            if (item == null)
            {
                var notFound = new OperationResult<ProcedureRecordDto>();
                notFound.AddNotFoundError("ProcedureRecord");
                return notFound;
            }

            return OperationResult<ProcedureRecordDto>.Success(MapProcedureToDto(item));
        }
        catch (Exception ex) { return OperationResult<ProcedureRecordDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ProcedureRecordDto>> CreateProcedureAsync(ProcedureRecordDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // The entity takes no Outcome, timing or intra-op or post-op notes from the dto, so
            // those stay at the entity's defaults on create.
            var entity = new ProcedureRecord
            {
                PatientId = dto.PatientId,
                ExaminationId = dto.ExaminationId,
                PrimarySurgeonId = dto.PrimarySurgeonId,
                ProcedureName = dto.ProcedureName,
                ProcedureCode = dto.ProcedureCode,
                Status = Enum.TryParse<ProcedureStatus>(dto.Status, out var status) ? status : ProcedureStatus.Scheduled,
                ScheduledDate = dto.ScheduledDate,
                RoomId = dto.RoomId,
                PreOpNotes = dto.PreOpNotes,
                AnesthesiaType = dto.AnesthesiaType,
                Complications = dto.Complications,
                EstimatedDurationMinutes = dto.EstimatedDurationMinutes
            };
            var saved = await _repository.AddAsync(entity, cancellationToken);
            // The saved entity is mapped without loaded navigations, so the patient, surgeon and
            // room names may come back null.
            return OperationResult<ProcedureRecordDto>.Success(MapProcedureToDto(saved));
        }
        catch (Exception ex) { return OperationResult<ProcedureRecordDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// Changes only the clinical and scheduling text fields. Patient, examination, surgeon, room,
    /// start and end times, and intra-op and post-op notes keep their stored values.
    /// </summary>
    public async Task<OperationResult<ProcedureRecordDto>> UpdateProcedureAsync(Guid id, ProcedureRecordDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // GetByIdAsync is used here instead of the including query, so the result mapped at
            // the end may lack patient, surgeon and room names.
            var entity = await _repository.GetByIdAsync(id, cancellationToken);
            if (entity == null)
            {
                var notFound = new OperationResult<ProcedureRecordDto>();
                notFound.AddNotFoundError("ProcedureRecord");
                return notFound;
            }

            entity.ProcedureName = dto.ProcedureName;
            entity.ProcedureCode = dto.ProcedureCode;
            entity.ScheduledDate = dto.ScheduledDate;
            // An unparseable status keeps the current one instead of resetting it. For example,
            // "xyz" on a record with a stored status leaves that status as it was.
            entity.Status = Enum.TryParse<ProcedureStatus>(dto.Status, out var st) ? st : entity.Status;
            entity.EstimatedDurationMinutes = dto.EstimatedDurationMinutes;
            entity.AnesthesiaType = dto.AnesthesiaType;
            entity.Outcome = dto.Outcome;
            entity.Complications = dto.Complications;
            entity.PreOpNotes = dto.PreOpNotes;
            // Time of change is recorded in UTC.
            entity.ModifiedAt = DateTime.UtcNow;

            await _repository.UpdateAsync(entity, cancellationToken);
            return OperationResult<ProcedureRecordDto>.Success(MapProcedureToDto(entity));
        }
        catch (Exception ex) { return OperationResult<ProcedureRecordDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteProcedureAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // Whether a missing id throws is up to the repository. If it does, the exception
            // becomes a Failure carrying its message.
            await _repository.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Status is written out with ToString, which produces the enum name that TryParse in create
    /// and update reads back.
    /// </summary>
    private static ProcedureRecordDto MapProcedureToDto(ProcedureRecord p) => new()
    {
        Id = p.Id,
        PatientId = p.PatientId,
        PatientName = p.Patient?.Name,
        ExaminationId = p.ExaminationId,
        PrimarySurgeonId = p.PrimarySurgeonId,
        PrimarySurgeonName = p.PrimarySurgeon?.Name,
        ProcedureName = p.ProcedureName,
        ProcedureCode = p.ProcedureCode,
        Status = p.Status.ToString(),
        ScheduledDate = p.ScheduledDate,
        StartTime = p.StartTime,
        EndTime = p.EndTime,
        RoomId = p.RoomId,
        RoomName = p.Room?.Name,
        EstimatedDurationMinutes = p.EstimatedDurationMinutes,
        AnesthesiaType = p.AnesthesiaType,
        Outcome = p.Outcome,
        Complications = p.Complications,
        PreOpNotes = p.PreOpNotes,
        IntraOpNotes = p.IntraOpNotes,
        PostOpNotes = p.PostOpNotes
    };
}
