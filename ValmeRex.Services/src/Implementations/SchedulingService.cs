/*
 * Manages clinic scheduling data through generic repositories: rooms, weekly slot templates,
 * blockout periods and staff shifts. It also computes the bookable time slots for a given day.
 * Every public method wraps its work in try/catch and reports an exception as a failure result
 * carrying the exception message. A record missing on lookup, update or soft delete gives a
 * not-found result instead. Rooms and slot templates are soft-deleted by clearing IsActive, while
 * blockouts and shifts go through the repository's DeleteAsync. GetAvailableSlotsAsync expands the
 * day's active templates into fixed-length slots, drops those overlapping a blockout, and counts
 * overlapping bookings read directly from the database context.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Keeps no state beyond the five readonly dependencies set in the constructor, so calls do not
/// affect each other except through the data they write.
/// </summary>
public class SchedulingService : ISchedulingService
{
    private readonly IRepository<Room> _roomRepository;
    private readonly IRepository<ScheduleSlotTemplate> _slotTemplateRepository;
    private readonly IRepository<ScheduleBlockout> _blockoutRepository;
    private readonly IRepository<StaffShift> _shiftRepository;
    /// <summary>
    /// Used only to read Bookings in GetAvailableSlotsAsync; every other entity goes through the
    /// repositories.
    /// </summary>
    private readonly ClinicDbContext _context;

    public SchedulingService(
        IRepository<Room> roomRepository,
        IRepository<ScheduleSlotTemplate> slotTemplateRepository,
        IRepository<ScheduleBlockout> blockoutRepository,
        IRepository<StaffShift> shiftRepository,
        ClinicDbContext context)
    {
        _roomRepository = roomRepository;
        _slotTemplateRepository = slotTemplateRepository;
        _blockoutRepository = blockoutRepository;
        _shiftRepository = shiftRepository;
        _context = context;
    }

    // ==================== Rooms ====================

    public async Task<OperationResult<IEnumerable<RoomDto>>> GetAllRoomsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Returns all rooms, inactive ones included, sorted by name; since DeleteRoomAsync
            // only deactivates, deleted rooms still appear here with IsActive false.
            var rooms = await _roomRepository.Query()
                .OrderBy(r => r.Name)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<RoomDto>>.Success(rooms.Select(MapRoomToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<RoomDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<RoomDto>> GetRoomByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var room = await _roomRepository.GetByIdAsync(id, cancellationToken);
            // A null from the repository becomes a not-found error rather than an exception, so
            // callers can tell a missing id apart from a failed query.
            if (room == null)
            {
                var notFound = new OperationResult<RoomDto>();
                notFound.AddNotFoundError("Room");
                return notFound;
            }

            return OperationResult<RoomDto>.Success(MapRoomToDto(room));
        }
        catch (Exception ex)
        {
            return OperationResult<RoomDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<RoomDto>> CreateRoomAsync(RoomDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // Text fields are trimmed before saving, and Name must be present because
            // dto.Name.Trim() throws on null, which the catch turns into a failure result. A Type
            // string that does not parse as a RoomType, or is null, falls back to Consultation
            // instead of producing an error.
            var room = new Room
            {
                Name = dto.Name.Trim(),
                Code = dto.Code?.Trim(),
                Type = Enum.TryParse<RoomType>(dto.Type, out var type) ? type : RoomType.Consultation,
                Location = dto.Location?.Trim(),
                Capacity = dto.Capacity,
                IsActive = dto.IsActive,
                Description = dto.Description?.Trim(),
                Equipment = dto.Equipment?.Trim()
            };

            // The entity returned by AddAsync is the one mapped, so the DTO's Id comes from it
            // rather than from the input.
            var created = await _roomRepository.AddAsync(room, cancellationToken);
            return OperationResult<RoomDto>.Success(MapRoomToDto(created));
        }
        catch (Exception ex)
        {
            return OperationResult<RoomDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<RoomDto>> UpdateRoomAsync(RoomDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // The whole DTO is applied to the stored room, so a caller must send every field; an
            // omitted optional field such as Code or Location is cleared to null.
            var room = await _roomRepository.GetByIdAsync(dto.Id, cancellationToken);
            if (room == null)
            {
                var notFound = new OperationResult<RoomDto>();
                notFound.AddNotFoundError("Room");
                return notFound;
            }

            room.Name = dto.Name.Trim();
            room.Code = dto.Code?.Trim();
            // Type follows the same rule as on create: a string that does not parse resets the
            // room to Consultation even if it had another type before.
            room.Type = Enum.TryParse<RoomType>(dto.Type, out var type) ? type : RoomType.Consultation;
            room.Location = dto.Location?.Trim();
            room.Capacity = dto.Capacity;
            room.IsActive = dto.IsActive;
            room.Description = dto.Description?.Trim();
            room.Equipment = dto.Equipment?.Trim();
            // ModifiedAt is stamped in UTC on update and soft delete, while CreateRoomAsync leaves
            // it unset.
            room.ModifiedAt = DateTime.UtcNow;

            await _roomRepository.UpdateAsync(room, cancellationToken);
            return OperationResult<RoomDto>.Success(MapRoomToDto(room));
        }
        catch (Exception ex)
        {
            return OperationResult<RoomDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteRoomAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var room = await _roomRepository.GetByIdAsync(id, cancellationToken);
            if (room == null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("Room");
                return notFound;
            }

            // Deleting only deactivates the room; this method touches no template, blockout or
            // other record that refers to its id.
            room.IsActive = false;
            room.ModifiedAt = DateTime.UtcNow;
            await _roomRepository.UpdateAsync(room, cancellationToken);

            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    // ==================== Slot Templates ====================

    public async Task<OperationResult<IEnumerable<ScheduleSlotTemplateDto>>> GetSlotTemplatesAsync(
        Guid? employeeId = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Only active templates are listed, with Employee and Room loaded so the DTOs carry
            // their names.
            var query = _slotTemplateRepository.Query()
                .Include(s => s.Employee)
                .Include(s => s.Room)
                .Where(s => s.IsActive);

            // Without an employee id, the templates of all employees are returned.
            if (employeeId.HasValue)
            {
                query = query.Where(s => s.EmployeeId == employeeId.Value);
            }

            // DayOfWeek is compared with date.DayOfWeek elsewhere in this class, so this sorts by
            // that enum's order, where Sunday comes first.
            var templates = await query
                .OrderBy(s => s.DayOfWeek)
                .ThenBy(s => s.StartTime)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<ScheduleSlotTemplateDto>>.Success(
                templates.Select(MapSlotTemplateToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ScheduleSlotTemplateDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ScheduleSlotTemplateDto>> CreateSlotTemplateAsync(
        ScheduleSlotTemplateDto dto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // New templates always start active, whatever IsActive the DTO carries; a null
            // EffectiveFrom or EffectiveUntil leaves the template open-ended on that side when
            // slots are computed.
            var template = new ScheduleSlotTemplate
            {
                EmployeeId = dto.EmployeeId,
                RoomId = dto.RoomId,
                DayOfWeek = dto.DayOfWeek,
                StartTime = dto.StartTime,
                EndTime = dto.EndTime,
                SlotDurationMinutes = dto.SlotDurationMinutes,
                MaxBookings = dto.MaxBookings,
                IsActive = true,
                EffectiveFrom = dto.EffectiveFrom,
                EffectiveUntil = dto.EffectiveUntil
            };

            var created = await _slotTemplateRepository.AddAsync(template, cancellationToken);

            // Reload with navigation properties
            var detailed = await _slotTemplateRepository.Query()
                .Include(s => s.Employee)
                .Include(s => s.Room)
                .FirstOrDefaultAsync(s => s.Id == created.Id, cancellationToken);

            // The null-forgiving operator relies on the reload finding the row just added; if it
            // did not, the mapper would throw and the catch would return a failure.
            return OperationResult<ScheduleSlotTemplateDto>.Success(MapSlotTemplateToDto(detailed!));
        }
        catch (Exception ex)
        {
            return OperationResult<ScheduleSlotTemplateDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ScheduleSlotTemplateDto>> UpdateSlotTemplateAsync(
        ScheduleSlotTemplateDto dto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var template = await _slotTemplateRepository.GetByIdAsync(dto.Id, cancellationToken);
            if (template == null)
            {
                var notFound = new OperationResult<ScheduleSlotTemplateDto>();
                notFound.AddNotFoundError("ScheduleSlotTemplate");
                return notFound;
            }

            // Unlike create, update copies IsActive from the DTO, so this is also how a template
            // switched off by DeleteSlotTemplateAsync is turned back on.
            template.EmployeeId = dto.EmployeeId;
            template.RoomId = dto.RoomId;
            template.DayOfWeek = dto.DayOfWeek;
            template.StartTime = dto.StartTime;
            template.EndTime = dto.EndTime;
            template.SlotDurationMinutes = dto.SlotDurationMinutes;
            template.MaxBookings = dto.MaxBookings;
            template.IsActive = dto.IsActive;
            template.EffectiveFrom = dto.EffectiveFrom;
            template.EffectiveUntil = dto.EffectiveUntil;
            template.ModifiedAt = DateTime.UtcNow;

            await _slotTemplateRepository.UpdateAsync(template, cancellationToken);

            // The template is read again with Employee and Room included because EmployeeId or
            // RoomId may have just changed and the DTO needs the matching names.
            var detailed = await _slotTemplateRepository.Query()
                .Include(s => s.Employee)
                .Include(s => s.Room)
                .FirstOrDefaultAsync(s => s.Id == template.Id, cancellationToken);

            return OperationResult<ScheduleSlotTemplateDto>.Success(MapSlotTemplateToDto(detailed!));
        }
        catch (Exception ex)
        {
            return OperationResult<ScheduleSlotTemplateDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteSlotTemplateAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var template = await _slotTemplateRepository.GetByIdAsync(id, cancellationToken);
            if (template == null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("ScheduleSlotTemplate");
                return notFound;
            }

            // A deactivated template drops out of both GetSlotTemplatesAsync and
            // GetAvailableSlotsAsync, since both filter on IsActive.
            template.IsActive = false;
            template.ModifiedAt = DateTime.UtcNow;
            await _slotTemplateRepository.UpdateAsync(template, cancellationToken);

            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    // ==================== Available Slots ====================

    public async Task<OperationResult<IEnumerable<AvailableSlotDto>>> GetAvailableSlotsAsync(
        DateTime date,
        Guid? employeeId = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Only the weekday of the date selects templates. The time part of date still matters
            // in the EffectiveFrom and EffectiveUntil checks below, and it is copied into each
            // slot's Date.
            var dayOfWeek = date.DayOfWeek;

            // Get active templates for this day
            var templateQuery = _slotTemplateRepository.Query()
                .Include(s => s.Employee)
                .Include(s => s.Room)
                .Where(s => s.IsActive && s.DayOfWeek == dayOfWeek)
                .Where(s => s.EffectiveFrom == null || s.EffectiveFrom <= date)
                .Where(s => s.EffectiveUntil == null || s.EffectiveUntil >= date);

            // Leaving employeeId null gives the slots of every employee who has a template for
            // that weekday.
            if (employeeId.HasValue)
            {
                templateQuery = templateQuery.Where(s => s.EmployeeId == employeeId.Value);
            }

            // Slots are appended template by template, so the result is grouped per template in
            // start-time order rather than sorted by each slot's time.
            var templates = await templateQuery
                .OrderBy(s => s.StartTime)
                .ToListAsync(cancellationToken);

            // Get blockouts for this date
            var blockouts = await _blockoutRepository.Query()
                .Where(b => b.StartDateTime.Date <= date.Date && b.EndDateTime.Date >= date.Date)
                .ToListAsync(cancellationToken);

            // Bookings of this date, counted below against the slots they overlap
            var bookings = await _context.Bookings
                .Where(b => b.Date.Date == date.Date && !b.IsAbsent && b.StartDate != null)
                .Select(b => new { b.StartDate, b.EndDate, b.DurationMinutes, b.DoctorEmployeeId })
                .ToListAsync(cancellationToken);

            // Generate available slots
            var availableSlots = new List<AvailableSlotDto>();

            // Each template is checked against the blockouts and bookings loaded once above. A
            // blockout is loaded if its calendar dates touch the day, so one from 22:00 the day
            // before to 08:00 today is included and can still remove early slots.
            foreach (var template in templates)
            {
                // Collect the blockouts that cover this template's employee and room
                var templateBlockouts = blockouts.Where(b =>
                    (!b.EmployeeId.HasValue || b.EmployeeId == template.EmployeeId) &&
                    (!b.RoomId.HasValue || b.RoomId == template.RoomId)).ToList();

                // Generate time slots within the template window
                var currentTime = template.StartTime;
                // A slot is produced only if it ends by EndTime, so a leftover shorter than the
                // duration is dropped. For example, 09:00–10:00 with 25-minute slots yields 09:00
                // and 09:25, then 09:50 stops because it would end at 10:15.
                while (currentTime.Add(TimeSpan.FromMinutes(template.SlotDurationMinutes)) <= template.EndTime)
                {
                    // Adding the time-of-day ticks to midnight of the date gives absolute instants
                    // that the blockout and booking ranges can be compared against.
                    var slotStart = date.Date.AddTicks(currentTime.Ticks);
                    // The same range decides CurrentBookings. A booking without EndDate is taken
                    // to last DurationMinutes, or 30 minutes if that is also null, so one starting
                    // at 09:40 counts against both a 09:25–09:50 slot and a 09:50–10:15 slot. The
                    // query's StartDate null check is what makes StartDate.Value usable in that
                    // count.
                    var slotEnd = slotStart.AddMinutes(template.SlotDurationMinutes);
                    // Overlap uses strict comparisons, so ranges that only touch do not collide: a
                    // blockout ending at 09:25 leaves the 09:25 slot free, while one from 09:30 to
                    // 10:30 removes the 09:25–09:50 slot. Blocked slots are left out entirely, but
                    // full slots are still returned with CurrentBookings and MaxBookings for the
                    // caller to compare.
                    if (!templateBlockouts.Any(b => b.StartDateTime < slotEnd && b.EndDateTime > slotStart))
                        availableSlots.Add(new AvailableSlotDto
                    {
                        Date = date,
                        StartTime = currentTime,
                        EndTime = currentTime.Add(TimeSpan.FromMinutes(template.SlotDurationMinutes)),
                        EmployeeId = template.EmployeeId,
                        EmployeeName = template.Employee?.Name,
                        RoomId = template.RoomId,
                        RoomName = template.Room?.Name,
                        // A booking with no doctor counts against every template's slot.
                        CurrentBookings = bookings.Count(b => (b.DoctorEmployeeId == null || b.DoctorEmployeeId == template.EmployeeId)
                            && b.StartDate < slotEnd && (b.EndDate ?? b.StartDate.Value.AddMinutes(b.DurationMinutes ?? 30)) > slotStart),
                        MaxBookings = template.MaxBookings
                    });

                    // Slots step by exactly the duration, so they never overlap each other, and a
                    // blocked slot does not shift the ones after it.
                    currentTime = currentTime.Add(TimeSpan.FromMinutes(template.SlotDurationMinutes));
                }
            }

            // An empty list still counts as success; it is returned when no template matches the
            // weekday, dates or employee, or when every slot is blocked.
            return OperationResult<IEnumerable<AvailableSlotDto>>.Success(availableSlots);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<AvailableSlotDto>>.Failure(ex.Message);
        }
    }

    // ==================== Blockouts ====================

    public async Task<OperationResult<IEnumerable<ScheduleBlockoutDto>>> GetBlockoutsAsync(
        DateTime startDate,
        DateTime endDate,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // A blockout is returned if any part of it falls in the range, including ones that
            // start before startDate or end after endDate; both bounds are inclusive.
            var blockouts = await _blockoutRepository.Query()
                .Include(b => b.Employee)
                .Include(b => b.Room)
                .Where(b => b.StartDateTime <= endDate && b.EndDateTime >= startDate)
                .OrderBy(b => b.StartDateTime)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<ScheduleBlockoutDto>>.Success(
                blockouts.Select(MapBlockoutToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ScheduleBlockoutDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ScheduleBlockoutDto>> CreateBlockoutAsync(
        ScheduleBlockoutDto dto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // A null EmployeeId or RoomId makes the blockout apply to every employee or every room
            // when slots are computed. IsRecurring is stored and returned, but slot computation
            // looks only at StartDateTime and EndDateTime.
            var blockout = new ScheduleBlockout
            {
                EmployeeId = dto.EmployeeId,
                RoomId = dto.RoomId,
                StartDateTime = dto.StartDateTime,
                EndDateTime = dto.EndDateTime,
                Reason = dto.Reason?.Trim(),
                IsRecurring = dto.IsRecurring
            };

            var created = await _blockoutRepository.AddAsync(blockout, cancellationToken);

            // Read back with Employee and Room included so the DTO has names for whichever of the
            // two ids are set.
            var detailed = await _blockoutRepository.Query()
                .Include(b => b.Employee)
                .Include(b => b.Room)
                .FirstOrDefaultAsync(b => b.Id == created.Id, cancellationToken);

            return OperationResult<ScheduleBlockoutDto>.Success(MapBlockoutToDto(detailed!));
        }
        catch (Exception ex)
        {
            return OperationResult<ScheduleBlockoutDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteBlockoutAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // No lookup comes first, so the outcome for an unknown id is decided by the
            // repository's DeleteAsync; any exception it throws becomes a failure result.
            await _blockoutRepository.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    // ==================== Shifts ====================

    public async Task<OperationResult<IEnumerable<StaffShiftDto>>> GetShiftsAsync(
        DateTime startDate,
        DateTime endDate,
        Guid? employeeId = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Shifts are filtered by ShiftDate with both ends inclusive, then sorted by date and
            // start time; an employeeId narrows them to one person.
            var query = _shiftRepository.Query()
                .Include(s => s.Employee)
                .Where(s => s.ShiftDate >= startDate && s.ShiftDate <= endDate);

            if (employeeId.HasValue)
            {
                query = query.Where(s => s.EmployeeId == employeeId.Value);
            }

            var shifts = await query
                .OrderBy(s => s.ShiftDate)
                .ThenBy(s => s.StartTime)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<StaffShiftDto>>.Success(
                shifts.Select(MapShiftToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<StaffShiftDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<StaffShiftDto>> CreateShiftAsync(
        StaffShiftCreateDto dto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Every new shift starts in the Scheduled status, and a Type that does not parse as a
            // ShiftType falls back to FullDay.
            var shift = new StaffShift
            {
                EmployeeId = dto.EmployeeId,
                ShiftDate = dto.ShiftDate,
                StartTime = dto.StartTime,
                EndTime = dto.EndTime,
                Type = Enum.TryParse<ShiftType>(dto.Type, out var type) ? type : ShiftType.FullDay,
                BreakMinutes = dto.BreakMinutes,
                Status = ShiftStatus.Scheduled,
                Notes = dto.Notes?.Trim()
            };

            var created = await _shiftRepository.AddAsync(shift, cancellationToken);

            // Only Employee is included, since a shift maps to an employee name and has no room.
            var detailed = await _shiftRepository.Query()
                .Include(s => s.Employee)
                .FirstOrDefaultAsync(s => s.Id == created.Id, cancellationToken);

            return OperationResult<StaffShiftDto>.Success(MapShiftToDto(detailed!));
        }
        catch (Exception ex)
        {
            return OperationResult<StaffShiftDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<StaffShiftDto>> UpdateShiftAsync(
        Guid id,
        StaffShiftCreateDto dto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var shift = await _shiftRepository.GetByIdAsync(id, cancellationToken);
            if (shift == null)
            {
                var notFound = new OperationResult<StaffShiftDto>();
                notFound.AddNotFoundError("StaffShift");
                return notFound;
            }

            // The editable fields are overwritten from the DTO, but Status keeps its stored value,
            // so this method never changes a shift's status.
            shift.EmployeeId = dto.EmployeeId;
            shift.ShiftDate = dto.ShiftDate;
            shift.StartTime = dto.StartTime;
            shift.EndTime = dto.EndTime;
            shift.Type = Enum.TryParse<ShiftType>(dto.Type, out var type) ? type : ShiftType.FullDay;
            shift.BreakMinutes = dto.BreakMinutes;
            shift.Notes = dto.Notes?.Trim();
            shift.ModifiedAt = DateTime.UtcNow;

            await _shiftRepository.UpdateAsync(shift, cancellationToken);

            // Reloaded by the id argument with Employee included, so a changed EmployeeId shows
            // the new employee's name.
            var detailed = await _shiftRepository.Query()
                .Include(s => s.Employee)
                .FirstOrDefaultAsync(s => s.Id == id, cancellationToken);

            return OperationResult<StaffShiftDto>.Success(MapShiftToDto(detailed!));
        }
        catch (Exception ex)
        {
            return OperationResult<StaffShiftDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteShiftAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // Unlike rooms and templates, shifts are deleted through the repository rather than
            // deactivated; an unknown id is left to the repository to handle.
            await _shiftRepository.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    // ==================== Mapping Helpers ====================

    private static RoomDto MapRoomToDto(Room r) => new()
    {
        Id = r.Id,
        Name = r.Name,
        Code = r.Code,
        Type = r.Type.ToString(),
        Location = r.Location,
        Capacity = r.Capacity,
        IsActive = r.IsActive,
        Description = r.Description,
        Equipment = r.Equipment
    };

    /// <summary>
    /// Employee and Room names are read with ?. so an entity loaded without those navigations maps
    /// to null names instead of throwing.
    /// </summary>
    private static ScheduleSlotTemplateDto MapSlotTemplateToDto(ScheduleSlotTemplate s) => new()
    {
        Id = s.Id,
        EmployeeId = s.EmployeeId,
        EmployeeName = s.Employee?.Name,
        RoomId = s.RoomId,
        RoomName = s.Room?.Name,
        DayOfWeek = s.DayOfWeek,
        StartTime = s.StartTime,
        EndTime = s.EndTime,
        SlotDurationMinutes = s.SlotDurationMinutes,
        MaxBookings = s.MaxBookings,
        IsActive = s.IsActive,
        EffectiveFrom = s.EffectiveFrom,
        EffectiveUntil = s.EffectiveUntil
    };

    /// <summary>
    /// The name stays null on whichever side of the blockout has no EmployeeId or RoomId, since the
    /// matching navigation is then empty.
    /// </summary>
    private static ScheduleBlockoutDto MapBlockoutToDto(ScheduleBlockout b) => new()
    {
        Id = b.Id,
        EmployeeId = b.EmployeeId,
        EmployeeName = b.Employee?.Name,
        RoomId = b.RoomId,
        RoomName = b.Room?.Name,
        StartDateTime = b.StartDateTime,
        EndDateTime = b.EndDateTime,
        Reason = b.Reason,
        IsRecurring = b.IsRecurring
    };

    /// <summary>
    /// Type and Status become their enum names; for Type these are the same strings that
    /// CreateShiftAsync and UpdateShiftAsync parse back.
    /// </summary>
    private static StaffShiftDto MapShiftToDto(StaffShift s) => new()
    {
        Id = s.Id,
        EmployeeId = s.EmployeeId,
        EmployeeName = s.Employee?.Name,
        ShiftDate = s.ShiftDate,
        StartTime = s.StartTime,
        EndTime = s.EndTime,
        Type = s.Type.ToString(),
        BreakMinutes = s.BreakMinutes,
        Status = s.Status.ToString(),
        Notes = s.Notes
    };
}
