/*
 * Serves service orders to callers as DTOs through a generic repository, and turns every exception
 * into a failed OperationResult instead of letting it propagate. Reads go through Query with the
 * patient, requester and performer navigations included, so MapToDto can fill in the three names.
 * Create and update map the saved entity directly, so those names may be null. Create copies most
 * DTO fields onto a new entity, while update changes only a fixed subset on an existing one. The
 * read, create and update paths all convert entities back through the one shared MapToDto.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class ServiceOrderService : IServiceOrderService
{
    /// <summary>
    /// The only state; every method's data access goes through this repository.
    /// </summary>
    private readonly IRepository<ServiceOrder> _repository;

    public ServiceOrderService(IRepository<ServiceOrder> repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// Passing Guid.Empty disables the patient filter, so every order in the repository is
    /// returned, newest first.
    /// </summary>
    public async Task<OperationResult<IEnumerable<ServiceOrderDto>>> GetPatientOrdersAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // All three related people are loaded so the mapped names are filled. Newest orders
            // come first, and an unknown patient gives an empty success.
            var items = await _repository.Query()
                .Include(e => e.Patient)
                .Include(e => e.RequestedByEmployee)
                .Include(e => e.PerformerEmployee)
                .Where(e => patientId == Guid.Empty || e.PatientId == patientId)
                .OrderByDescending(e => e.OrderedDate)
                .ToListAsync(ct);
            
            // Select runs MapToDto lazily, over the list that is already loaded, when the caller
            // enumerates the result.
            return OperationResult<IEnumerable<ServiceOrderDto>>.Success(items.Select(MapToDto));
        }
        catch (Exception ex)
        {
            // Any exception, including cancellation through ct, is caught and reported as a
            // failure that carries only its message; the other methods below handle exceptions the
            // same way.
            return OperationResult<IEnumerable<ServiceOrderDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ServiceOrderDto>> GetOrderByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // Query with Include is used instead of GetByIdAsync so the returned names are
            // populated.
            var item = await _repository.Query()
                .Include(x => x.Patient)
                .Include(x => x.RequestedByEmployee)
                .Include(x => x.PerformerEmployee)
                .FirstOrDefaultAsync(x => x.Id == id, ct);
                
            // Not-found is a distinct result, not a failure.
            if (item == null)
            {
                // A result built without Success or Failure, then given a not-found error for the
                // ServiceOrder entity name.
                var notFound = new OperationResult<ServiceOrderDto>();
                notFound.AddNotFoundError("ServiceOrder");
                return notFound;
            }
            return OperationResult<ServiceOrderDto>.Success(MapToDto(item));
        }
        catch (Exception ex)
        {
            return OperationResult<ServiceOrderDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ServiceOrderDto>> CreateOrderAsync(ServiceOrderDto dto, CancellationToken ct = default)
    {
        try
        {
            // CompletedDate, ResultSummary and Notes are not copied, so a new order starts with
            // the entity's own values for them. A null OrderDescription is stored as an empty
            // string, and an OrderDate left at default(DateTime), 0001-01-01, is replaced with the
            // current UTC time.
            var entity = new ServiceOrder
            {
                PatientId = dto.PatientId,
                RequestedByEmployeeId = dto.RequestedByEmployeeId,
                PerformerEmployeeId = dto.PerformerEmployeeId,
                OrderNumber = dto.OrderNumber,
                Category = dto.Category,
                Status = dto.Status,
                Priority = dto.Priority,
                OrderCode = dto.OrderCode,
                OrderDescription = dto.OrderDescription ?? string.Empty,
                ReasonCode = dto.ReasonCode,
                ReasonDescription = dto.ReasonDescription,
                OrderDate = dto.OrderDate == default ? DateTime.UtcNow : dto.OrderDate,
                ScheduledDate = dto.ScheduledDate,
                ClinicalNotes = dto.ClinicalNotes
            };
            
            // The entity that AddAsync returns is what gets mapped, so the caller sees whatever
            // values it carries after the add.
            var created = await _repository.AddAsync(entity, ct);
            // The new entity was not loaded with Include, so the mapped names may be null.
            return OperationResult<ServiceOrderDto>.Success(MapToDto(created));
        }
        catch (Exception ex)
        {
            return OperationResult<ServiceOrderDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ServiceOrderDto>> UpdateOrderAsync(Guid id, ServiceOrderDto dto, CancellationToken ct = default)
    {
        try
        {
            // Loaded without Include, which is enough for changing scalar fields.
            var entity = await _repository.GetByIdAsync(id, ct);
            if (entity == null)
            {
                var notFound = new OperationResult<ServiceOrderDto>();
                notFound.AddNotFoundError("ServiceOrder");
                return notFound;
            }
            
            // Only the performer, scheduling, status and result fields change. Patient, requester,
            // order number, codes, reason and order date keep their created values, and nulls in
            // the dto clear stored values.
            entity.PerformerEmployeeId = dto.PerformerEmployeeId;
            entity.Status = dto.Status;
            entity.Priority = dto.Priority;
            entity.ScheduledDate = dto.ScheduledDate;
            entity.CompletedDate = dto.CompletedDate;
            entity.ClinicalNotes = dto.ClinicalNotes;
            entity.ResultSummary = dto.ResultSummary;
            entity.Notes = dto.Notes;
            // ModifiedAt is stamped in UTC on every update that finds its entity, just before
            // UpdateAsync is called.
            entity.ModifiedAt = DateTime.UtcNow;
            
            await _repository.UpdateAsync(entity, ct);
            // The entity was loaded without Include, so the names may come back null.
            return OperationResult<ServiceOrderDto>.Success(MapToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<ServiceOrderDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteOrderAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // No existence check is made first. How DeleteAsync treats an unknown id decides the
            // outcome, and only a thrown exception turns into a failure.
            await _repository.DeleteAsync(id, ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Null-conditional access keeps mapping from throwing when a navigation was not loaded.
    /// </summary>
    private static ServiceOrderDto MapToDto(ServiceOrder e) => new()
    {
        Id = e.Id,
        PatientId = e.PatientId,
        PatientName = e.Patient?.Name,
        RequestedByEmployeeId = e.RequestedByEmployeeId,
        RequestedByName = e.RequestedByEmployee?.Name,
        PerformerEmployeeId = e.PerformerEmployeeId,
        PerformerName = e.PerformerEmployee?.Name,
        OrderNumber = e.OrderNumber,
        Category = e.Category,
        Status = e.Status,
        Priority = e.Priority,
        OrderCode = e.OrderCode,
        OrderDescription = e.OrderDescription,
        ReasonCode = e.ReasonCode,
        ReasonDescription = e.ReasonDescription,
        OrderDate = e.OrderDate,
        ScheduledDate = e.ScheduledDate,
        CompletedDate = e.CompletedDate,
        ClinicalNotes = e.ClinicalNotes,
        ResultSummary = e.ResultSummary
    };
}
