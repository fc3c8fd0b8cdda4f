/*
 * Maintains order-set templates and turns one template into draft service orders for a patient.
 * Reads include the set's Items so the mapper can count and copy them. Create builds items from
 * the dto, while update changes only header fields. Execution loads the set with its items and
 * adds one ServiceOrder per item through the order repository. It then adds a single
 * OrderSetExecution holding that count through the execution repository, so the writes are
 * separate repository calls made in that order. The three repositories are set once in the
 * constructor and are the only state.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Manages order-set templates and runs them. Each run turns a set's items into draft ServiceOrders
/// and logs one OrderSetExecution. Exceptions, cancellation included, return as a Failure with the
/// message.
/// </summary>
public class OrderSetService : IOrderSetService
{
    /// <summary>
    /// Holds templates and their items. Items are written only as part of a new set in
    /// CreateOrderSetAsync.
    /// </summary>
    private readonly IRepository<OrderSet> _setRepo;
    /// <summary>
    /// Gets one log row for each execution that reaches the end of its item loop.
    /// </summary>
    private readonly IRepository<OrderSetExecution> _execRepo;
    /// <summary>
    /// Gets the draft orders generated by ExecuteOrderSetAsync. No other method here uses it.
    /// </summary>
    private readonly IRepository<ServiceOrder> _orderRepo;

    public OrderSetService(
        IRepository<OrderSet> setRepo, 
        IRepository<OrderSetExecution> execRepo,
        IRepository<ServiceOrder> orderRepo)
    {
        _setRepo = setRepo;
        _execRepo = execRepo;
        _orderRepo = orderRepo;
    }

    /// <summary>
    /// Returns every set, active or not, sorted by Name ascending. Items are included, so ItemCount
    /// matches the loaded items.
    /// </summary>
    public async Task<OperationResult<IEnumerable<OrderSetDto>>> GetOrderSetsAsync(CancellationToken ct = default)
    {
        try
        {
            var entities = await _setRepo.Query()
                .Include(e => e.Items)
                .OrderBy(e => e.Name)
                .ToListAsync(ct);

            return OperationResult<IEnumerable<OrderSetDto>>.Success(entities.Select(MapSetToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<OrderSetDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Same include as the list, so the single result carries its items. An unknown id is reported
    /// through AddNotFoundError.
    /// </summary>
    public async Task<OperationResult<OrderSetDto>> GetOrderSetByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _setRepo.Query()
                .Include(x => x.Items)
                .FirstOrDefaultAsync(x => x.Id == id, ct);
                
            if (entity is null)
            {
                var notFound = new OperationResult<OrderSetDto>();
                notFound.AddNotFoundError("OrderSet");
                return notFound;
            }
            
            return OperationResult<OrderSetDto>.Success(MapSetToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<OrderSetDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<OrderSetDto>> CreateOrderSetAsync(OrderSetDto dto, CancellationToken ct = default)
    {
        try
        {
            // A null Items list becomes an empty one, so a set can be created with no items. Item
            // Ids and OrderSetId are not taken from the dto and are left to the entity and
            // repository.
            var entity = new OrderSet
            {
                Name = dto.Name,
                Description = dto.Description,
                ConditionCode = dto.ConditionCode,
                ConditionName = dto.ConditionName,
                Specialty = dto.Specialty,
                IsActive = dto.IsActive,
                Items = dto.Items?.Select(i => new OrderSetItem 
                { 
                    SortOrder = i.SortOrder, OrderCode = i.OrderCode, Category = i.Category,
                    Description = i.Description, DefaultInstructions = i.DefaultInstructions,
                    DefaultPriority = i.DefaultPriority, IsOptional = i.IsOptional
                }).ToList() ?? new List<OrderSetItem>()
            };
            
            var added = await _setRepo.AddAsync(entity, ct);
            return OperationResult<OrderSetDto>.Success(MapSetToDto(added));
        }
        catch (Exception ex)
        {
            return OperationResult<OrderSetDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<OrderSetDto>> UpdateOrderSetAsync(Guid id, OrderSetDto dto, CancellationToken ct = default)
    {
        try
        {
            // Items is not included here, so ItemCount and Items in the result depend on what the
            // repository loads.
            var entity = await _setRepo.GetByIdAsync(id, ct);
            if (entity == null)
            {
                var notFound = new OperationResult<OrderSetDto>();
                notFound.AddNotFoundError("OrderSet");
                return notFound;
            }
            
            // Items are left untouched. Only the set's header fields change.
            entity.Name = dto.Name;
            entity.Description = dto.Description;
            entity.ConditionCode = dto.ConditionCode;
            entity.ConditionName = dto.ConditionName;
            entity.Specialty = dto.Specialty;
            entity.IsActive = dto.IsActive;
            entity.ModifiedAt = DateTime.UtcNow;

            await _setRepo.UpdateAsync(entity, ct);
            // ItemCount is computed as Items?.Count ?? 0. If the fetched entity has a null Items
            // collection, the result shows 0 items and an empty list.
            return OperationResult<OrderSetDto>.Success(MapSetToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<OrderSetDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteOrderSetAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // Success only means DeleteAsync did not throw. Nothing is looked up first.
            await _setRepo.DeleteAsync(id, ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Returns not-found before anything is written when the set id is unknown. IsActive is not
    /// checked, so inactive sets run too, and items marked IsOptional produce orders like any
    /// other.
    /// </summary>
    public async Task<OperationResult<OrderSetExecutionDto>> ExecuteOrderSetAsync(OrderSetExecutionDto dto, CancellationToken ct = default)
    {
        try
        {
            var orderSet = await _setRepo.Query()
                .Include(x => x.Items)
                .FirstOrDefaultAsync(x => x.Id == dto.OrderSetId, ct);
                
            if (orderSet is null)
            {
                var notFound = new OperationResult<OrderSetExecutionDto>();
                notFound.AddNotFoundError("OrderSet");
                return notFound;
            }

            // Counts only orders whose AddAsync returned, so it equals the item count when the
            // loop finishes. A set with no items, or with a null Items collection, still logs an
            // execution with 0.
            int ordersGenerated = 0;

            // Generate a ServiceOrder for each item
            foreach (var item in orderSet.Items ?? Enumerable.Empty<OrderSetItem>())
            {
                // OrderNumber is "OS-", the UTC day as yyyyMMdd, a dash and the first six hex
                // characters of a new Guid. DefaultPriority is parsed ignoring case, and
                // Enum.TryParse also accepts numeric strings. Null, empty or unmatched text falls
                // back to Routine. Every order starts as Draft, and DefaultInstructions become
                // ClinicalNotes.
                var order = new ServiceOrder
                {
                    PatientId = dto.PatientId,
                    RequestedByEmployeeId = dto.ExecutedByEmployeeId,
                    OrderNumber = $"OS-{DateTime.UtcNow:yyyyMMdd}-{Guid.NewGuid().ToString("N")[..6]}",
                    Category = item.Category,
                    Status = ServiceOrderStatus.Draft,
                    Priority = Enum.TryParse<ServiceOrderPriority>(item.DefaultPriority, true, out var priority)
                        ? priority
                        : ServiceOrderPriority.Routine,
                    OrderCode = item.OrderCode,
                    OrderDescription = item.Description,
                    OrderDate = DateTime.UtcNow,
                    ClinicalNotes = item.DefaultInstructions
                };
                // Each order is added with its own repository call inside the loop, in the order
                // the Items collection yields them. SortOrder is not used to order them here.
                await _orderRepo.AddAsync(order, ct);
                ordersGenerated++;
            }

            // This is written only after the loop. If any order fails to add, the catch returns
            // Failure and this call logs no execution, though orders added before the failure are
            // not removed here.
            var execution = new OrderSetExecution
            {
                OrderSetId = dto.OrderSetId,
                PatientId = dto.PatientId,
                ExecutedByEmployeeId = dto.ExecutedByEmployeeId,
                ExecutedDate = DateTime.UtcNow,
                OrdersGenerated = ordersGenerated,
                Notes = dto.Notes
            };
            
            // The returned DTO is built from the added row. ExecutedDate is therefore the UTC time
            // set above, not any value supplied in the dto.
            var added = await _execRepo.AddAsync(execution, ct);
            // OrderSetName comes from the loaded set, not from the dto.
            return OperationResult<OrderSetExecutionDto>.Success(new OrderSetExecutionDto
            {
                Id = added.Id,
                OrderSetId = added.OrderSetId,
                OrderSetName = orderSet.Name,
                PatientId = added.PatientId,
                ExecutedByEmployeeId = added.ExecutedByEmployeeId,
                ExecutedDate = added.ExecutedDate,
                OrdersGenerated = added.OrdersGenerated,
                Notes = added.Notes
            });
        }
        catch (Exception ex)
        {
            return OperationResult<OrderSetExecutionDto>.Failure(ex.Message);
        }
    }

    // ── Mappers ──

    private static OrderSetDto MapSetToDto(OrderSet e) => new()
    {
        Id = e.Id,
        Name = e.Name,
        Description = e.Description,
        ConditionCode = e.ConditionCode,
        ConditionName = e.ConditionName,
        Specialty = e.Specialty,
        IsActive = e.IsActive,
        ItemCount = e.Items?.Count ?? 0,
        Items = e.Items?.Select(i => new OrderSetItemDto
        {
            Id = i.Id,
            OrderSetId = i.OrderSetId,
            SortOrder = i.SortOrder,
            OrderCode = i.OrderCode,
            Category = i.Category,
            Description = i.Description,
            DefaultInstructions = i.DefaultInstructions,
            DefaultPriority = i.DefaultPriority,
            IsOptional = i.IsOptional
        }).ToList() ?? new List<OrderSetItemDto>()
    };
}
