/*
 * Stores and reads shift handovers through a generic repository and returns them as DTOs wrapped
 * in OperationResult. Every public method catches any exception and returns a Failure carrying
 * only its message, and lookups that find nothing return a result with a not-found error instead.
 * Queries eager-load the two employees and the items with their patients so MapToDto can fill in
 * names. MapToDto turns any navigation that was not loaded into a null name or an empty item list.
 * New handovers start as Pending, and SubmitHandoverAsync and AcknowledgeHandoverAsync set their
 * status without checking the current one.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class ShiftHandoverService : IShiftHandoverService
{
    /// <summary>
    /// Handover store, used for every read and write of handovers and, through the parent handover,
    /// of their items.
    /// </summary>
    private readonly IRepository<ShiftHandover> _repository;
    /// <summary>
    /// Read only by EmployeeIdAsync, to turn typed staff names into employee ids.
    /// </summary>
    private readonly IRepository<Employee> _employees;

    public ShiftHandoverService(IRepository<ShiftHandover> repository, IRepository<Employee> employees)
    {
        _repository = repository;
        _employees = employees;
    }

    /// <summary>
    /// Lists handovers newest shift first; with fromDate set, only those whose ShiftStartTime is at
    /// or after it (inclusive), otherwise all of them.
    /// </summary>
    public async Task<OperationResult<IEnumerable<ShiftHandoverDto>>> GetHandoversAsync(DateTime? fromDate = null, CancellationToken ct = default)
    {
        try
        {
            // The includes load FromEmployee, ToEmployee and each item's Patient so their names
            // reach the DTO; dropping one leaves that name null rather than failing.
            IQueryable<ShiftHandover> query = _repository.Query()
                .Include(e => e.FromEmployee)
                .Include(e => e.ToEmployee)
                .Include(e => e.Items)
                .ThenInclude(i => i.Patient);

            if (fromDate.HasValue)
                query = query.Where(e => e.ShiftStartTime >= fromDate.Value);

            var entities = await query.OrderByDescending(e => e.ShiftStartTime).ToListAsync(ct);
            // Select is left lazy over the loaded list, so MapToDto runs when the caller
            // enumerates the result, outside this try block.
            var dtos = entities.Select(MapToDto);
            return OperationResult<IEnumerable<ShiftHandoverDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ShiftHandoverDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Loads one handover with the same includes as the list query, so a single record carries the
    /// same names as in the list.
    /// </summary>
    public async Task<OperationResult<ShiftHandoverDto>> GetHandoverByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _repository.Query()
                .Include(e => e.FromEmployee)
                .Include(e => e.ToEmployee)
                .Include(e => e.Items)
                .ThenInclude(i => i.Patient)
                .FirstOrDefaultAsync(x => x.Id == id, ct);
            
            if (entity == null)
            {
                // Not-found is reported through AddNotFoundError rather than Failure, so callers
                // can tell a missing record from an exception.
                var notFoundResult = new OperationResult<ShiftHandoverDto>();
                notFoundResult.AddNotFoundError("ShiftHandover");
                return notFoundResult;
            }

            return OperationResult<ShiftHandoverDto>.Success(MapToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<ShiftHandoverDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Status is always set to Pending here, whatever dto.Status holds, and AcknowledgedAt is not
    /// copied; a null dto.Items becomes an empty item list.
    /// </summary>
    public async Task<OperationResult<ShiftHandoverDto>> CreateHandoverAsync(ShiftHandoverDto dto, CancellationToken ct = default)
    {
        try
        {
            var entity = new ShiftHandover
            {
                FromEmployeeId = dto.FromEmployeeId,
                ToEmployeeId = dto.ToEmployeeId,
                Status = ShiftHandoverStatus.Pending,
                ShiftStartTime = dto.ShiftStartTime,
                ShiftEndTime = dto.ShiftEndTime,
                Summary = dto.Summary,
                Notes = dto.Notes,
                Items = dto.Items?.Select(i => new HandoverItem
                {
                    PatientId = i.PatientId,
                    Category = i.Category,
                    Description = i.Description,
                    Priority = i.Priority,
                    IsCompleted = i.IsCompleted
                }).ToList() ?? new List<HandoverItem>()
            };

            var created = await _repository.AddAsync(entity, ct);
            // The entity returned by AddAsync is mapped; navigations that were not loaded on it
            // come out as null employee and patient names.
            return OperationResult<ShiftHandoverDto>.Success(MapToDto(created));
        }
        catch (Exception ex)
        {
            return OperationResult<ShiftHandoverDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Loads through GetByIdAsync without includes, so the returned DTO has names and items only if
    /// the repository loads them.
    /// </summary>
    public async Task<OperationResult<ShiftHandoverDto>> AcknowledgeHandoverAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _repository.GetByIdAsync(id, ct);
            if (entity == null)
            {
                var notFoundResult = new OperationResult<ShiftHandoverDto>();
                notFoundResult.AddNotFoundError("ShiftHandover");
                return notFoundResult;
            }

            entity.Status = ShiftHandoverStatus.Acknowledged;
            // AcknowledgedAt and ModifiedAt come from two separate UtcNow reads, so they can
            // differ by a few ticks.
            entity.AcknowledgedAt = DateTime.UtcNow;
            entity.ModifiedAt = DateTime.UtcNow;
            await _repository.UpdateAsync(entity, ct);

            return OperationResult<ShiftHandoverDto>.Success(MapToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<ShiftHandoverDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Does no existence check of its own; what happens for an unknown id depends entirely on
    /// DeleteAsync.
    /// </summary>
    public async Task<OperationResult> DeleteHandoverAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            await _repository.DeleteAsync(id, ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// An Id that is null or Guid.Empty creates a new handover; any other Id updates that record.
    /// </summary>
    public async Task<OperationResult<ShiftHandoverDto>> CreateOrUpdateHandoverAsync(ShiftHandoverCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            ShiftHandover entity;
            if (dto.Id.HasValue && dto.Id.Value != Guid.Empty)
            {
                // A missing record throws here, and the catch below turns it into a plain Failure
                // with that message, not a not-found error.
                entity = await _repository.Query()
                    .Include(e => e.FromEmployee)
                    .Include(e => e.ToEmployee)
                    .Include(e => e.Items)
                    .ThenInclude(i => i.Patient)
                    .FirstOrDefaultAsync(x => x.Id == dto.Id.Value, ct) ?? throw new InvalidOperationException("ShiftHandover not found");
                // An update changes the two staff (typed by name), Summary (from GeneralNotes) and
                // ModifiedAt; ShiftDate is ignored on this path.
                entity.FromEmployeeId = await EmployeeIdAsync(dto.OutgoingStaffName, ct);
                entity.ToEmployeeId = await EmployeeIdAsync(dto.IncomingStaffName, ct);
                entity.Summary = dto.GeneralNotes;
                entity.ModifiedAt = DateTime.UtcNow;
                await _repository.UpdateAsync(entity, ct);
            }
            else
            {
                // A new record gets ShiftStartTime at 00:00 on ShiftDate, with DateTimeKind
                // Unspecified; ShiftEndTime, Notes and Items stay at their defaults. A staff name
                // that matches no employee stores Guid.Empty.
                entity = new ShiftHandover
                {
                    FromEmployeeId = await EmployeeIdAsync(dto.OutgoingStaffName, ct),
                    ToEmployeeId = await EmployeeIdAsync(dto.IncomingStaffName, ct),
                    Status = ShiftHandoverStatus.Pending,
                    ShiftStartTime = dto.ShiftDate.ToDateTime(TimeOnly.MinValue),
                    Summary = dto.GeneralNotes
                };
                // The local variable is replaced with the entity returned by the repository, and
                // that entity is what gets mapped.
                entity = await _repository.AddAsync(entity, ct);
            }
            return OperationResult<ShiftHandoverDto>.Success(MapToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<ShiftHandoverDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Sets Submitted from any current status, including Acknowledged, and leaves AcknowledgedAt
    /// untouched.
    /// </summary>
    public async Task<OperationResult<ShiftHandoverDto>> SubmitHandoverAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _repository.GetByIdAsync(id, ct);
            if (entity == null)
            {
                var notFoundResult = new OperationResult<ShiftHandoverDto>();
                notFoundResult.AddNotFoundError("ShiftHandover");
                return notFoundResult;
            }

            entity.Status = ShiftHandoverStatus.Submitted;
            entity.ModifiedAt = DateTime.UtcNow;
            await _repository.UpdateAsync(entity, ct);

            return OperationResult<ShiftHandoverDto>.Success(MapToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<ShiftHandoverDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Loads only the items and their patients, not the employees, since only item DTOs are
    /// returned.
    /// </summary>
    public async Task<OperationResult<IEnumerable<HandoverItemDto>>> GetItemsAsync(Guid handoverId, CancellationToken ct = default)
    {
        try
        {
            var entity = await _repository.Query()
                .Include(e => e.Items)
                .ThenInclude(i => i.Patient)
                .FirstOrDefaultAsync(x => x.Id == handoverId, ct);

            // An unknown handover id gives not-found, whereas a handover that exists but has no
            // items gives success with an empty list.
            if (entity == null)
            {
                var notFoundResult = new OperationResult<IEnumerable<HandoverItemDto>>();
                notFoundResult.AddNotFoundError("ShiftHandover");
                return notFoundResult;
            }

            // Uses the same item projection as MapToDto, with a null collection giving an empty
            // list.
            var dtos = entity.Items?.Select(i => new HandoverItemDto
            {
                Id = i.Id,
                ShiftHandoverId = i.ShiftHandoverId,
                PatientId = i.PatientId,
                PatientName = i.Patient?.Name,
                Category = i.Category,
                Description = i.Description,
                Priority = i.Priority,
                IsCompleted = i.IsCompleted
            }).ToList() ?? new List<HandoverItemDto>();

            return OperationResult<IEnumerable<HandoverItemDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<HandoverItemDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Adds one item by loading its parent handover with its items and saving the parent, so an
    /// unknown ShiftHandoverId gives not-found before anything is written.
    /// </summary>
    public async Task<OperationResult<HandoverItemDto>> AddItemAsync(HandoverItemCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            var entity = await _repository.Query()
                .Include(e => e.Items)
                .FirstOrDefaultAsync(x => x.Id == dto.ShiftHandoverId, ct);

            if (entity == null)
            {
                var notFoundResult = new OperationResult<HandoverItemDto>();
                notFoundResult.AddNotFoundError("ShiftHandover");
                return notFoundResult;
            }

            // Category and IsCompleted are not taken from the DTO. Priority is stored as the text
            // of dto.Priority, and any non-empty ActionRequired text only sets IsActionRequired to
            // true; the text itself is not kept.
            var item = new HandoverItem
            {
                ShiftHandoverId = dto.ShiftHandoverId,
                PatientId = dto.PatientId,
                Description = dto.Description,
                Priority = dto.Priority.ToString(),
                IsActionRequired = !string.IsNullOrEmpty(dto.ActionRequired)
            };

            // A null Items collection is replaced so the Add below cannot throw.
            if (entity.Items == null) entity.Items = new List<HandoverItem>();
            entity.Items.Add(item);
            // The item is saved by updating the parent it was added to; no separate item insert is
            // made.
            await _repository.UpdateAsync(entity, ct);

            // The response is built from the new item itself, so PatientName and Category are not
            // filled in.
            return OperationResult<HandoverItemDto>.Success(new HandoverItemDto
            {
                Id = item.Id,
                ShiftHandoverId = item.ShiftHandoverId,
                PatientId = item.PatientId,
                Description = item.Description,
                Priority = item.Priority,
                IsCompleted = item.IsCompleted
            });
        }
        catch (Exception ex)
        {
            return OperationResult<HandoverItemDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// The clinic's employee with this full name; Guid.Empty (which no employee has) when none matches.
    /// </summary>
    private Task<Guid> EmployeeIdAsync(string? name, CancellationToken ct) =>
        _employees.Query().Where(e => e.Name == name).Select(e => e.Id).FirstOrDefaultAsync(ct);

    /// <summary>
    /// Static projection with no database access. A null FromEmployee, ToEmployee or Patient gives
    /// a null name, and a null Items gives an empty list, so callers may pass partly loaded
    /// entities.
    /// </summary>
    private static ShiftHandoverDto MapToDto(ShiftHandover e)
    {
        return new ShiftHandoverDto
        {
            Id = e.Id,
            FromEmployeeId = e.FromEmployeeId,
            FromEmployeeName = e.FromEmployee?.Name,
            ToEmployeeId = e.ToEmployeeId,
            ToEmployeeName = e.ToEmployee?.Name,
            Status = e.Status,
            ShiftStartTime = e.ShiftStartTime,
            ShiftEndTime = e.ShiftEndTime,
            Summary = e.Summary,
            AcknowledgedAt = e.AcknowledgedAt,
            Notes = e.Notes,
            Items = e.Items?.Select(i => new HandoverItemDto
            {
                Id = i.Id,
                ShiftHandoverId = i.ShiftHandoverId,
                PatientId = i.PatientId,
                PatientName = i.Patient?.Name,
                Category = i.Category,
                Description = i.Description,
                Priority = i.Priority,
                IsCompleted = i.IsCompleted
            }).ToList() ?? new List<HandoverItemDto>()
        };
    }
}
