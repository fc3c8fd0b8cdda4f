/*
 * Manages low-stock alerts for inventory items. CheckAndGenerateAlertsAsync scans items at or
 * below their minimum quantity and adds an alert for each one that has no open alert.
 * GetActiveAlertsAsync lists the open alerts, and AcknowledgeAlertAsync closes one. While an
 * item's alert is open, no new alert is created for that item, so repeated checks don't pile up
 * duplicates. Failures are returned as OperationResult messages, not thrown.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class LowStockAlertService : ILowStockAlertService
{
    private readonly ServerDbContext _context;

    public LowStockAlertService(ServerDbContext context)
    {
        _context = context;
    }

    public async Task<OperationResult<IEnumerable<LowStockAlertDto>>> GetActiveAlertsAsync(CancellationToken ct = default)
    {
        try
        {
            // The != true tests keep rows whose flag is false, and also null ones if the column is
            // nullable. Results come newest first.
            var items = await _context.Set<LowStockAlert>()
                .Where(a => a.IsDeleted != true && a.IsAcknowledged != true)
                .OrderByDescending(a => a.AlertDate)
                .Select(a => new LowStockAlertDto
                {
                    Id = a.Id,
                    ItemName = a.ItemName,
                    CurrentQuantity = a.CurrentQuantity,
                    ReorderThreshold = a.ReorderThreshold,
                    ReorderQuantity = a.ReorderQuantity,
                    IsAcknowledged = a.IsAcknowledged,
                    AlertDate = a.AlertDate
                })
                .ToListAsync(ct);
            return OperationResult<IEnumerable<LowStockAlertDto>>.Success(items);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<LowStockAlertDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> AcknowledgeAlertAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // FindAsync looks up by primary key, returning an already tracked instance if there is
            // one, and does not consult IsDeleted. Calling this on an alert that is already
            // acknowledged overwrites AcknowledgedAt with the current time.
            var alert = await _context.Set<LowStockAlert>().FindAsync([id], ct);
            if (alert is null)
            {
                var r = new OperationResult(); r.AddNotFoundError("Alert"); return r;
            }

            alert.IsAcknowledged = true;
            alert.AcknowledgedAt = DateTime.UtcNow;
            alert.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> CheckAndGenerateAlertsAsync(CancellationToken ct = default)
    {
        try
        {
            // Items with a MinimumQuantity of zero or less are skipped, so an item with no minimum
            // set never alerts, even at quantity zero.
            var lowStockItems = await _context.Set<InventoryItem>()
                .Where(i => i.IsDeleted != true
                    && i.CurrentQuantity <= i.MinimumQuantity
                    && i.MinimumQuantity > 0)
                .ToListAsync(ct);

            foreach (var item in lowStockItems)
            {
                // Runs one query per low item. New alerts added in this loop are not saved yet,
                // but each item is visited once, so the loop itself cannot create two alerts for
                // one item.
                var hasUnacknowledged = await _context.Set<LowStockAlert>()
                    .AnyAsync(a => a.InventoryItemId == item.Id
                        && a.IsAcknowledged != true
                        && a.IsDeleted != true, ct);

                if (!hasUnacknowledged)
                {
                    // Example: an item with MinimumQuantity 5 and CurrentQuantity 3 gets an alert
                    // with CurrentQuantity 3, ReorderThreshold 5 and ReorderQuantity 10. The int
                    // cast binds before the doubling.
                    _context.Set<LowStockAlert>().Add(new LowStockAlert
                    {
                        InventoryItemId = item.Id,
                        ItemName = item.Name,
                        CurrentQuantity = (int)item.CurrentQuantity,
                        ReorderThreshold = (int)item.MinimumQuantity,
                        ReorderQuantity = (int)item.MinimumQuantity * 2,
                        AlertDate = DateTime.UtcNow
                    });
                }
            }

            // One save commits all the alerts added above together. If no item was low, there is
            // nothing to save.
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }
}
