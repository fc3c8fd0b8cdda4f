/*
 * Keeps each patient's waiting-list entries through an entry repository. Each entry starts as
 * Waiting and can be moved to Notified, Booked or Cancelled, and any of these status methods can
 * be called whatever the entry's current status. Every public method catches any exception and
 * returns a failed OperationResult carrying only the exception's message, so callers check the
 * result instead of catching. The write methods load the entry by id, change it, save it with
 * UpdateAsync and then read it back, and MapToDto builds the DTO from that fresh copy.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class WaitingListService : IWaitingListService
{
    private readonly IRepository<WaitingListEntry> _repository;
    private readonly ClinicDbContext _context;

    public WaitingListService(IRepository<WaitingListEntry> repository, ClinicDbContext context)
    {
        _repository = repository;
        _context = context;
    }

    public async Task<OperationResult<IEnumerable<WaitingListEntryDto>>> GetActiveEntriesAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Active means Waiting or Notified. Entries are sorted by Priority's underlying enum
            // value, so the order follows how WaitingListPriority declares its members. Within one
            // priority, the oldest RequestedDate comes first.
            var list = await _repository.Query().Include(w => w.Patient)
                .Where(w => w.Status == WaitingListStatus.Waiting || w.Status == WaitingListStatus.Notified)
                .OrderBy(w => w.Priority)
                .ThenBy(w => w.RequestedDate)
                .ToListAsync(cancellationToken);
            // Select is lazy, so MapToDto runs when the caller enumerates the result. The rows are
            // already in memory by then, so that causes no further query.
            return OperationResult<IEnumerable<WaitingListEntryDto>>.Success(list.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<WaitingListEntryDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<WaitingListEntryDto>>> GetByPatientAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            // Includes entries in every status, newest request first.
            var list = await _repository.Query().Include(w => w.Patient)
                .Where(w => w.PatientId == patientId)
                .OrderByDescending(w => w.RequestedDate)
                .ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<WaitingListEntryDto>>.Success(list.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<WaitingListEntryDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<WaitingListEntryDto>> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // Only Patient is included. MapToDto leaves PreferredEmployeeName and ServiceName null
            // unless those navigations are already populated.
            var entity = await _repository.Query().Include(w => w.Patient).FirstOrDefaultAsync(w => w.Id == id, cancellationToken);
            if (entity == null)
                return OperationResult<WaitingListEntryDto>.Failure("Waiting list entry not found");
            return OperationResult<WaitingListEntryDto>.Success(MapToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<WaitingListEntryDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<WaitingListEntryDto>> CreateAsync(WaitingListEntryCreateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // RequestedDate uses local time (DateTime.Now), not UTC. Enum.TryParse is
            // case-sensitive here, and a null or unknown Priority string falls back to Normal. A
            // numeric string such as "2" parses to that underlying value even if no member has it.
            var entity = new WaitingListEntry
            {
                PatientId = dto.PatientId,
                PreferredEmployeeId = dto.PreferredEmployeeId,
                MedicalServiceId = dto.MedicalServiceId,
                RequestedDate = DateTime.Now,
                PreferredDateFrom = dto.PreferredDateFrom,
                PreferredDateTo = dto.PreferredDateTo,
                PreferredTimeFrom = dto.PreferredTimeFrom,
                PreferredTimeTo = dto.PreferredTimeTo,
                Priority = Enum.TryParse<WaitingListPriority>(dto.Priority, out var p) ? p : WaitingListPriority.Normal,
                Status = WaitingListStatus.Waiting,
                Notes = dto.Notes?.Trim()
            };
            await _repository.AddAsync(entity, cancellationToken);
            // The entry is read back without Include, so PatientName in the returned DTO is null
            // unless Patient is loaded by other means. The null-forgiving operator assumes the row
            // just added is found.
            var created = await _repository.Query().FirstOrDefaultAsync(w => w.Id == entity.Id, cancellationToken);
            return OperationResult<WaitingListEntryDto>.Success(MapToDto(created!));
        }
        catch (Exception ex)
        {
            return OperationResult<WaitingListEntryDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// PatientId, Status and RequestedDate are never changed here. Every preference field is
    /// overwritten from the DTO, so a null in the DTO clears the stored value.
    /// </summary>
    public async Task<OperationResult<WaitingListEntryDto>> UpdateAsync(Guid id, WaitingListEntryCreateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _repository.Query().FirstOrDefaultAsync(w => w.Id == id, cancellationToken);
            if (entity == null)
                return OperationResult<WaitingListEntryDto>.Failure("Not found");
            entity.PreferredEmployeeId = dto.PreferredEmployeeId;
            entity.MedicalServiceId = dto.MedicalServiceId;
            entity.PreferredDateFrom = dto.PreferredDateFrom;
            entity.PreferredDateTo = dto.PreferredDateTo;
            entity.PreferredTimeFrom = dto.PreferredTimeFrom;
            entity.PreferredTimeTo = dto.PreferredTimeTo;
            // Unlike CreateAsync, an unparsable Priority keeps the entry's current priority rather
            // than resetting it to Normal.
            entity.Priority = Enum.TryParse<WaitingListPriority>(dto.Priority, out var p) ? p : entity.Priority;
            entity.Notes = dto.Notes?.Trim();
            await _repository.UpdateAsync(entity, cancellationToken);
            var updated = await _repository.Query().FirstOrDefaultAsync(w => w.Id == id, cancellationToken);
            return OperationResult<WaitingListEntryDto>.Success(MapToDto(updated!));
        }
        catch (Exception ex)
        {
            return OperationResult<WaitingListEntryDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Stamps NotifiedAt in local time and returns the entry through GetByIdAsync, so PatientName
    /// is filled. If that final read fails, the status change is already saved.
    /// </summary>
    public async Task<OperationResult<WaitingListEntryDto>> NotifyAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _repository.Query().FirstOrDefaultAsync(w => w.Id == id, cancellationToken);
            if (entity == null)
                return OperationResult<WaitingListEntryDto>.Failure("Not found");
            entity.Status = WaitingListStatus.Notified;
            entity.NotifiedAt = DateTime.Now;
            await _repository.UpdateAsync(entity, cancellationToken);
            return await GetByIdAsync(id, cancellationToken);
        }
        catch (Exception ex)
        {
            return OperationResult<WaitingListEntryDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// bookingId is stored as given without being looked up. NotifiedAt is left as it was.
    /// </summary>
    public async Task<OperationResult<WaitingListEntryDto>> BookAsync(Guid id, Guid bookingId, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _repository.Query().FirstOrDefaultAsync(w => w.Id == id, cancellationToken);
            if (entity == null)
                return OperationResult<WaitingListEntryDto>.Failure("Not found");
            entity.Status = WaitingListStatus.Booked;
            entity.BookedAppointmentId = bookingId;
            await _repository.UpdateAsync(entity, cancellationToken);
            return await GetByIdAsync(id, cancellationToken);
        }
        catch (Exception ex)
        {
            return OperationResult<WaitingListEntryDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// The row is kept with Cancelled status, which the Waiting/Notified filter in
    /// GetActiveEntriesAsync then leaves out.
    /// </summary>
    public async Task<OperationResult> CancelAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _repository.Query().FirstOrDefaultAsync(w => w.Id == id, cancellationToken);
            if (entity == null)
                return OperationResult.Failure("Not found");
            entity.Status = WaitingListStatus.Cancelled;
            await _repository.UpdateAsync(entity, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// The navigation names use null-conditional access, so a navigation that was not loaded yields
    /// a null name instead of an exception. Priority and Status are sent as their enum member
    /// names.
    /// </summary>
    private static WaitingListEntryDto MapToDto(WaitingListEntry w) => new()
    {
        Id = w.Id,
        PatientId = w.PatientId,
        PatientName = w.Patient?.Name,
        PreferredEmployeeId = w.PreferredEmployeeId,
        PreferredEmployeeName = w.PreferredEmployee?.Name,
        MedicalServiceId = w.MedicalServiceId,
        ServiceName = w.MedicalService?.Name,
        RequestedDate = w.RequestedDate,
        PreferredDateFrom = w.PreferredDateFrom,
        PreferredDateTo = w.PreferredDateTo,
        PreferredTimeFrom = w.PreferredTimeFrom,
        PreferredTimeTo = w.PreferredTimeTo,
        Priority = w.Priority.ToString(),
        Status = w.Status.ToString(),
        NotifiedAt = w.NotifiedAt,
        BookedAppointmentId = w.BookedAppointmentId,
        Notes = w.Notes
    };
}
