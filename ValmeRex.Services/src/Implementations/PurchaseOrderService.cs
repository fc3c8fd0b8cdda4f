/*
 * Lists, fetches, creates or updates, approves, receives and soft-deletes procurement orders
 * through an EF Core context, and reports each outcome as an OperationResult instead of throwing.
 * Every public method turns any exception into a Failure result that carries its message, and a
 * missing row into a not-found error. The two read methods skip rows flagged IsDeleted, load lines
 * with Include and convert through MapOrder. Each write loads or adds an entity, changes it and
 * commits with a single SaveChangesAsync call.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class PurchaseOrderService : IPurchaseOrderService
{
    /// <summary>
    /// One context instance is shared by every method, so entities tracked by one call stay tracked
    /// for later calls on the same service instance.
    /// </summary>
    private readonly ServerDbContext _ctx;

    public PurchaseOrderService(ServerDbContext context) { _ctx = context; }

    public async Task<OperationResult<IEnumerable<PurchaseOrderDto>>> GetAllAsync(CancellationToken ct = default)
    {
        try
        {
            // Orders are returned newest OrderDate first. Soft-deleted orders are left out.
            var data = await _ctx.Set<ProcurementOrder>()
                .Include(o => o.Lines)
                .Where(o => !o.IsDeleted)
                .OrderByDescending(o => o.OrderDate)
                .Select(o => MapOrder(o))
                .ToListAsync(ct);

            return OperationResult<IEnumerable<PurchaseOrderDto>>.Success(data);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PurchaseOrderDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PurchaseOrderDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var o = await _ctx.Set<ProcurementOrder>()
                .Include(o => o.Lines)
                .FirstOrDefaultAsync(o => o.Id == id && !o.IsDeleted, ct);
            if (o is null) { var r = new OperationResult<PurchaseOrderDto>(); r.AddNotFoundError("PurchaseOrder"); return r; }

            return OperationResult<PurchaseOrderDto>.Success(MapOrder(o));
        }
        catch (Exception ex) { return OperationResult<PurchaseOrderDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PurchaseOrderDto>> CreateOrUpdateAsync(PurchaseOrderCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            ProcurementOrder entity;
            // A null or empty Id means create. Any other value means update an existing order.
            if (dto.Id.HasValue && dto.Id.Value != Guid.Empty)
            {
                // This lookup matches on Id alone, so an order already flagged IsDeleted is still
                // found and updated here.
                entity = await _ctx.Set<ProcurementOrder>()
                    .Include(o => o.Lines)
                    .FirstOrDefaultAsync(o => o.Id == dto.Id.Value, ct)
                    ?? new ProcurementOrder();

                // The fallback instance stands for "not found", and it is detected by its Id still
                // being Guid.Empty.
                if (entity.Id == Guid.Empty)
                {
                    var err = new OperationResult<PurchaseOrderDto>(); err.AddNotFoundError("PurchaseOrder"); return err;
                }
                entity.ModifiedAt = DateTime.UtcNow;
                // The order's existing lines are dropped, and the list is rebuilt below from
                // dto.Lines, so the DTO must carry the full line set and not only the changes.
                entity.Lines.Clear();
            }
            else
            {
                // The number is "PO-" followed by the UTC time down to the second, so two orders
                // created in the same second get the same number.
                entity = new ProcurementOrder
                {
                    OrderNumber = $"PO-{DateTime.UtcNow:yyyyMMddHHmmss}",
                    Status = PurchaseOrderStatus.Draft
                };
                _ctx.Set<ProcurementOrder>().Add(entity);
            }

            entity.SupplierName = dto.SupplierName;
            entity.OrderDate = dto.OrderDate;
            entity.ExpectedDeliveryDate = dto.ExpectedDeliveryDate;
            entity.Notes = dto.Notes;

            // A null dto.Lines throws here, and the catch below turns that into a Failure result.
            foreach (var line in dto.Lines)
            {
                entity.Lines.Add(new ProcurementOrderLine
                {
                    ProcurementOrderId = entity.Id,
                    ItemName = line.ItemName,
                    ItemCode = line.ItemCode,
                    QuantityOrdered = line.QuantityOrdered,
                    UnitPrice = line.UnitPrice,
                    LineTotal = line.QuantityOrdered * line.UnitPrice
                });
            }

            // The header total is the sum of the rebuilt line totals, or 0 when there are no
            // lines.
            entity.TotalAmount = entity.Lines.Sum(l => l.LineTotal);
            await _ctx.SaveChangesAsync(ct);

            return OperationResult<PurchaseOrderDto>.Success(MapOrder(entity));
        }
        catch (Exception ex) { return OperationResult<PurchaseOrderDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// The status becomes Approved whatever the current status is, and a soft-deleted order can
    /// also be approved, because FindAsync does not filter on IsDeleted.
    /// </summary>
    public async Task<OperationResult> ApproveAsync(Guid id, string approvedBy, CancellationToken ct = default)
    {
        try
        {
            var o = await _ctx.Set<ProcurementOrder>().FindAsync([id], ct);
            if (o is null) { var r = new OperationResult(); r.AddNotFoundError("PurchaseOrder"); return r; }

            o.Status = PurchaseOrderStatus.Approved;
            o.ApprovedBy = approvedBy;
            o.ApprovedDate = DateTime.UtcNow;
            o.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);

            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult> ReceiveOrderAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var o = await _ctx.Set<ProcurementOrder>().Include(o => o.Lines).FirstOrDefaultAsync(o => o.Id == id, ct);
            if (o is null) { var r = new OperationResult(); r.AddNotFoundError("PurchaseOrder"); return r; }

            o.Status = PurchaseOrderStatus.Received;
            o.ModifiedAt = DateTime.UtcNow;

            // Receiving is all or nothing: every line is marked as fully delivered by copying its
            // ordered quantity.
            foreach (var l in o.Lines) { l.QuantityReceived = l.QuantityOrdered; }
            await _ctx.SaveChangesAsync(ct);

            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Delete is soft: the row stays and is only flagged, so calling it again on the same id still
    /// succeeds.
    /// </summary>
    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var o = await _ctx.Set<ProcurementOrder>().FindAsync([id], ct);
            if (o is null) { var r = new OperationResult(); r.AddNotFoundError("PurchaseOrder"); return r; }

            o.IsDeleted = true;
            o.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Lines must already be loaded, since only o.Lines is read. Notes and the approval and
    /// modification timestamps are not copied into the DTO.
    /// </summary>
    private static PurchaseOrderDto MapOrder(ProcurementOrder o) => new()
    {
        Id = o.Id,
        OrderNumber = o.OrderNumber,
        SupplierName = o.SupplierName,
        Status = o.Status,
        OrderDate = o.OrderDate,
        ExpectedDeliveryDate = o.ExpectedDeliveryDate,
        TotalAmount = o.TotalAmount,
        ApprovedBy = o.ApprovedBy,
        Lines = o.Lines.Select(l => new PurchaseOrderLineDto
        {
            Id = l.Id,
            ItemName = l.ItemName,
            ItemCode = l.ItemCode,
            QuantityOrdered = l.QuantityOrdered,
            QuantityReceived = l.QuantityReceived,
            UnitPrice = l.UnitPrice,
            LineTotal = l.LineTotal
        }).ToList()
    };
}
