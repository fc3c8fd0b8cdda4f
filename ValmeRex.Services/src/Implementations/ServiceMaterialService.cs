/*
 * Keeps the list of inventory items and quantities a medical service consumes, and applies that
 * list to stock when the service is performed. Saving checks the whole list first, soft-deletes
 * every current row for the service, and inserts the new rows in one SaveChanges. It then rereads
 * through GetMaterialsAsync, so the caller gets the stored, sorted view. DeductAsync works on a
 * context the caller passes in and only stages changes: item quantities, one usage transaction per
 * material and any low-stock alerts. Persisting those changes is left to the caller.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class ServiceMaterialService : IServiceMaterialService
{
    private readonly ServerDbContext _context;

    public ServiceMaterialService(ServerDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Reads untracked rows with their inventory item, then maps and sorts by item name in memory.
    /// A missing item yields a null name and unit, and any exception is returned as a failure
    /// carrying its message rather than thrown.
    /// </summary>
    public async Task<OperationResult<List<ServiceMaterialDto>>> GetMaterialsAsync(Guid medicalServiceId, CancellationToken cancellationToken = default)
    {
        try
        {
            var materials = await _context.ServiceMaterials
                .AsNoTracking()
                .Include(m => m.InventoryItem)
                .Where(m => !m.IsDeleted && m.MedicalServiceId == medicalServiceId)
                .ToListAsync(cancellationToken);

            var result = materials
                .Select(m => new ServiceMaterialDto
                {
                    InventoryItemId = m.InventoryItemId,
                    ItemName = m.InventoryItem?.Name,
                    Unit = m.InventoryItem?.Unit,
                    Quantity = m.Quantity
                })
                .OrderBy(m => m.ItemName)
                .ToList();

            return OperationResult<List<ServiceMaterialDto>>.Success(result);
        }
        catch (Exception ex)
        {
            return OperationResult<List<ServiceMaterialDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Replaces the service's whole material list. An empty list passes every check and simply
    /// soft-deletes all current rows, leaving the service with no materials.
    /// </summary>
    public async Task<OperationResult<List<ServiceMaterialDto>>> SaveMaterialsAsync(Guid medicalServiceId, List<ServiceMaterialDto> materials, CancellationToken cancellationToken = default)
    {
        try
        {
            if (materials.Any(m => m.Quantity <= 0))
                return OperationResult<List<ServiceMaterialDto>>.Failure("Each material needs a quantity above zero.");

            // Duplicates are rejected here so the count comparison further down is exact: each
            // distinct id must match exactly one live inventory row.
            if (materials.GroupBy(m => m.InventoryItemId).Any(g => g.Count() > 1))
                return OperationResult<List<ServiceMaterialDto>>.Failure("An item appears twice in the materials.");

            var serviceExists = await _context.MedicalServices
                .AnyAsync(s => s.Id == medicalServiceId && !s.IsDeleted, cancellationToken);

            if (!serviceExists)
                return OperationResult<List<ServiceMaterialDto>>.Failure("Service not found.");

            var itemIds = materials.Select(m => m.InventoryItemId).ToList();
            var foundItems = await _context.InventoryItems
                .Where(i => itemIds.Contains(i.Id) && !i.IsDeleted)
                .CountAsync(cancellationToken);

            // Example: ids A and B where B is soft-deleted gives foundItems 1 against a count of
            // 2, so the save fails before anything is changed.
            if (foundItems != itemIds.Count)
                return OperationResult<List<ServiceMaterialDto>>.Failure("Inventory item not found.");

            var existing = await _context.ServiceMaterials
                .Where(m => !m.IsDeleted && m.MedicalServiceId == medicalServiceId)
                .ToListAsync(cancellationToken);

            // Old rows are soft-deleted rather than updated, so earlier lists stay in the table
            // and reads skip them through IsDeleted.
            foreach (var row in existing)
            {
                row.IsDeleted = true;
                row.ModifiedAt = DateTime.UtcNow;
            }

            foreach (var dto in materials)
            {
                _context.ServiceMaterials.Add(new ServiceMaterial
                {
                    MedicalServiceId = medicalServiceId,
                    InventoryItemId = dto.InventoryItemId,
                    Quantity = dto.Quantity
                });
            }

            // One SaveChanges writes the deletions and the inserts together.
            await _context.SaveChangesAsync(cancellationToken);

            // Rereading supplies item names and units from the inventory items, which this method
            // never copies from the incoming DTOs.
            return await GetMaterialsAsync(medicalServiceId, cancellationToken);
        }
        catch (Exception ex)
        {
            return OperationResult<List<ServiceMaterialDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Stages stock deductions for one performed service on the caller's context without saving, so
    /// the caller must call SaveChanges. The query is tracked rather than AsNoTracking, which is
    /// what lets the quantity edits reach the database.
    /// </summary>
    internal static async Task DeductAsync(ServerDbContext context, Guid medicalServiceId, Guid patientId, string reference, CancellationToken cancellationToken)
    {
        var materials = await context.ServiceMaterials
            .Include(m => m.InventoryItem)
            .Where(m => !m.IsDeleted && m.MedicalServiceId == medicalServiceId)
            .ToListAsync(cancellationToken);

        foreach (var material in materials)
        {
            var item = material.InventoryItem;
            // Materials whose item is missing or soft-deleted are skipped, and no transaction is
            // written for them.
            if (item is null || item.IsDeleted)
                continue;

            // Captured first: QuantityBefore/QuantityAfter is the ledger, and both have to be the
            // same decimal the item row ends up holding.
            decimal before = item.CurrentQuantity;
            item.CurrentQuantity -= material.Quantity;
            item.ModifiedAt = DateTime.UtcNow;

            context.InventoryTransactions.Add(new InventoryTransaction
            {
                InventoryItemId = item.Id,
                Type = InventoryTransactionType.Used,
                Quantity = material.Quantity,
                UnitCost = item.UnitCost,
                QuantityBefore = before,
                QuantityAfter = item.CurrentQuantity,
                PatientId = patientId,
                ReferenceNumber = reference,
                Notes = "Used in procedure"
            });

            // Fires on the crossing, not below a threshold: while unacknowledged, one alert per
            // item is the standing arrangement.
            bool crossedThreshold = item.MinimumQuantity > 0
                && before > item.MinimumQuantity
                && item.CurrentQuantity <= item.MinimumQuantity;

            // Example: MinimumQuantity 10, before 12, material 3 gives 9, so the threshold was
            // crossed; starting from 9 it would not fire again. A zero minimum never fires.
            // AnyAsync reads the database, so it sees only alerts that are already saved.
            if (crossedThreshold
                && !await context.LowStockAlerts.AnyAsync(
                    a => !a.IsDeleted && !a.IsAcknowledged && a.InventoryItemId == item.Id,
                    cancellationToken))
            {
                // Quantities are rounded for the integer fields: current 1.7 with minimum 2.5
                // gives CurrentQuantity 1, ReorderThreshold 3 and ReorderQuantity 5, the ceiling
                // of 5.0.
                context.LowStockAlerts.Add(new LowStockAlert
                {
                    InventoryItemId = item.Id,
                    ItemName = item.Name,
                    CurrentQuantity = (int)Math.Floor(item.CurrentQuantity),
                    ReorderThreshold = (int)Math.Ceiling(item.MinimumQuantity),
                    ReorderQuantity = (int)Math.Ceiling(item.MinimumQuantity * 2m),
                    AlertDate = DateTime.UtcNow
                });
            }
        }
    }
}
