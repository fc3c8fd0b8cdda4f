/*
 * Manages inventory items and the stock movements recorded against them through one
 * ClinicDbContext. Item methods read, search, create, edit and delete InventoryItem rows and
 * convert them with MapToDto. StockInAsync, StockOutAsync and AdjustStockAsync each load an item
 * by key, change its CurrentQuantity and add an InventoryTransaction with the before and after
 * quantities. The report methods read the fields those movements keep current (CurrentQuantity,
 * MinimumQuantity, ExpiryDate and UnitCost) to produce low-stock, expiry and value figures.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Each stock movement changes the item's CurrentQuantity and adds a transaction holding the
/// quantity before and after. Both are saved by one SaveChangesAsync call, so they persist
/// together.
/// </summary>
public class InventoryService : IInventoryService
{
    /// <summary>
    /// Every method works on this one context, so all changes it tracks are written by the next
    /// SaveChangesAsync call on it.
    /// </summary>
    private readonly ClinicDbContext _context;

    public InventoryService(ClinicDbContext context)
    {
        _context = context;
    }

    #region Items

    public async Task<List<InventoryItemDto>> GetAllItemsAsync()
    {
        // Results are sorted by Category, then by Name within each category.
        return await _context.Set<InventoryItem>()
            .OrderBy(i => i.Category)
            .ThenBy(i => i.Name)
            .Select(i => MapToDto(i))
            .ToListAsync();
    }

    public async Task<InventoryItemDto?> GetItemByIdAsync(int id)
    {
        // FindAsync looks up by primary key and gives null when no row has that Id, which becomes
        // a null result here.
        var item = await _context.Set<InventoryItem>().FindAsync(id);
        return item != null ? MapToDto(item) : null;
    }

    public async Task<List<InventoryItemDto>> SearchItemsAsync(string searchTerm, string? category = null)
    {
        // Filters are added only for non-blank arguments, so a blank term with no category returns
        // every item sorted by name.
        var query = _context.Set<InventoryItem>().AsQueryable();

        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            // Both sides are lowercased, so matching ignores case whatever the database collation
            // is. For example, "ASP" matches "Aspirin" by name or code.
            searchTerm = searchTerm.ToLower();
            // Description can be null, so it is checked before being lowercased.
            query = query.Where(i => 
                i.Name.ToLower().Contains(searchTerm) ||
                i.Code.ToLower().Contains(searchTerm) ||
                (i.Description != null && i.Description.ToLower().Contains(searchTerm)));
        }

        // When both filters are given, an item must match the term and the exact category.
        if (!string.IsNullOrWhiteSpace(category))
        {
            // This comparison is exact, unlike the lowercased term match above.
            query = query.Where(i => i.Category == category);
        }

        return await query
            .OrderBy(i => i.Name)
            .Select(i => MapToDto(i))
            .ToListAsync();
    }

    public async Task<InventoryItemDto> CreateItemAsync(InventoryItemDto dto)
    {
        // Every DTO field except Id is copied, including the starting CurrentQuantity, which is
        // stored without any transaction.
        var item = new InventoryItem
        {
            Code = dto.Code,
            Name = dto.Name,
            Description = dto.Description,
            Category = dto.Category,
            Unit = dto.Unit,
            CurrentQuantity = dto.CurrentQuantity,
            MinimumQuantity = dto.MinimumQuantity,
            MaximumQuantity = dto.MaximumQuantity,
            UnitCost = dto.UnitCost,
            SellingPrice = dto.SellingPrice,
            Supplier = dto.Supplier,
            Location = dto.Location,
            ExpiryDate = dto.ExpiryDate,
            BatchNumber = dto.BatchNumber,
            IsActive = dto.IsActive,
            RequiresPrescription = dto.RequiresPrescription
        };

        // Add only starts tracking the new item; nothing is written until SaveChangesAsync.
        _context.Set<InventoryItem>().Add(item);
        await _context.SaveChangesAsync();

        // The database assigns Id during SaveChangesAsync. The same dto instance is returned with
        // that Id filled in.
        dto.Id = item.Id;
        return dto;
    }

    public async Task<InventoryItemDto> UpdateItemAsync(InventoryItemDto dto)
    {
        // The item is found by dto.Id, and a missing item throws rather than creating a new row.
        var item = await _context.Set<InventoryItem>().FindAsync(dto.Id);
        if (item == null)
            throw new InvalidOperationException("Item not found");

        // CurrentQuantity is not copied here. After creation, quantity changes through StockIn,
        // StockOut or Adjust, each of which records a transaction.
        item.Code = dto.Code;
        item.Name = dto.Name;
        item.Description = dto.Description;
        item.Category = dto.Category;
        item.Unit = dto.Unit;
        item.MinimumQuantity = dto.MinimumQuantity;
        item.MaximumQuantity = dto.MaximumQuantity;
        item.UnitCost = dto.UnitCost;
        item.SellingPrice = dto.SellingPrice;
        item.Supplier = dto.Supplier;
        item.Location = dto.Location;
        item.ExpiryDate = dto.ExpiryDate;
        item.BatchNumber = dto.BatchNumber;
        item.IsActive = dto.IsActive;
        item.RequiresPrescription = dto.RequiresPrescription;

        // Changes made to the tracked item above are detected and written by this call.
        await _context.SaveChangesAsync();
        // The caller's dto is returned as passed, so its CurrentQuantity is whatever was sent, not
        // the stored quantity.
        return dto;
    }

    public async Task<bool> DeleteItemAsync(int id)
    {
        // An unknown Id returns false instead of throwing, so callers can tell a missing item from
        // a completed deletion.
        var item = await _context.Set<InventoryItem>().FindAsync(id);
        if (item == null)
            return false;

        _context.Set<InventoryItem>().Remove(item);
        await _context.SaveChangesAsync();
        return true;
    }

    #endregion

    #region Transactions

    /// <summary>
    /// A null itemId lists every item. A null days lists all dates. With the default of 30, the
    /// window starts at the current local time 30 days ago.
    /// </summary>
    public async Task<List<InventoryTransactionDto>> GetTransactionsAsync(Guid? itemId = null, int? days = 30)
    {
        // The item and patient are included so the projection below can fill ItemName and
        // PatientName; either name is null when the related row is absent.
        var query = _context.Set<InventoryTransaction>()
            .Include(t => t.InventoryItem)
            .Include(t => t.Patient)
            .AsQueryable();

        if (itemId.HasValue)
        {
            query = query.Where(t => t.InventoryItemId == itemId.Value);
        }

        if (days.HasValue)
        {
            // The window uses local time, matching the DateTime.Now values the stock methods store
            // as TransactionDate. With days = 7 at noon on the 10th, transactions from noon on the
            // 3rd onward are kept.
            var fromDate = DateTime.Now.AddDays(-days.Value);
            query = query.Where(t => t.TransactionDate >= fromDate);
        }

        // Newest transactions come first.
        return await query
            .OrderByDescending(t => t.TransactionDate)
            .Select(t => new InventoryTransactionDto
            {
                Id = t.Id,
                InventoryItemId = t.InventoryItemId,
                ItemName = t.InventoryItem != null ? t.InventoryItem.Name : null,
                Type = t.Type.ToString(),
                Quantity = t.Quantity,
                UnitCost = t.UnitCost,
                QuantityBefore = t.QuantityBefore,
                QuantityAfter = t.QuantityAfter,
                TransactionDate = t.TransactionDate,
                Notes = t.Notes,
                ReferenceNumber = t.ReferenceNumber,
                PatientId = t.PatientId,
                PatientName = t.Patient != null ? t.Patient.Name : null,
                PerformedBy = t.PerformedBy
            })
            .ToListAsync();
    }

    public async Task<InventoryTransactionDto> StockInAsync(StockInDto dto)
    {
        var item = await _context.Set<InventoryItem>().FindAsync(dto.InventoryItemId);
        if (item == null)
            throw new InvalidOperationException("Item not found");

        // This is captured before the increment. For example, 40 on hand plus 10 received records
        // 40 → 50.
        var qtyBefore = item.CurrentQuantity;
        item.CurrentQuantity += dto.Quantity;

        // Update pricing and batch info
        if (dto.UnitCost > 0)
            item.UnitCost = dto.UnitCost;
        // Blank batch or supplier values and a null expiry keep the item's current values.
        if (!string.IsNullOrWhiteSpace(dto.BatchNumber))
            item.BatchNumber = dto.BatchNumber;
        if (dto.ExpiryDate.HasValue)
            item.ExpiryDate = dto.ExpiryDate;
        if (!string.IsNullOrWhiteSpace(dto.Supplier))
            item.Supplier = dto.Supplier;

        // The transaction records dto.UnitCost even when it is zero or less and the item's cost
        // was left unchanged. For example, receiving at 0 keeps an item cost of 2.50 but logs 0 on
        // the transaction.
        var transaction = new InventoryTransaction
        {
            InventoryItemId = dto.InventoryItemId,
            Type = InventoryTransactionType.StockIn,
            Quantity = dto.Quantity,
            UnitCost = dto.UnitCost,
            QuantityBefore = qtyBefore,
            QuantityAfter = item.CurrentQuantity,
            TransactionDate = DateTime.Now,
            Notes = dto.Notes,
            ReferenceNumber = dto.ReferenceNumber,
            PerformedBy = dto.PerformedBy
        };

        _context.Set<InventoryTransaction>().Add(transaction);
        // The transaction's Id is assigned by this save, so the DTO below can only be built after
        // it.
        await _context.SaveChangesAsync();

        // The DTO is built from the in-memory entities rather than read back, and patient fields
        // stay unset because stock in carries no patient.
        return new InventoryTransactionDto
        {
            Id = transaction.Id,
            InventoryItemId = transaction.InventoryItemId,
            ItemName = item.Name,
            Type = transaction.Type.ToString(),
            Quantity = transaction.Quantity,
            UnitCost = transaction.UnitCost,
            QuantityBefore = transaction.QuantityBefore,
            QuantityAfter = transaction.QuantityAfter,
            TransactionDate = transaction.TransactionDate,
            Notes = transaction.Notes,
            ReferenceNumber = transaction.ReferenceNumber,
            PerformedBy = transaction.PerformedBy
        };
    }

    public async Task<InventoryTransactionDto> StockOutAsync(StockOutDto dto)
    {
        var item = await _context.Set<InventoryItem>().FindAsync(dto.InventoryItemId);
        if (item == null)
            throw new InvalidOperationException("Item not found");

        // Issuing exactly the quantity on hand is allowed. With 5 on hand, issuing 5 leaves 0 and
        // issuing 6 throws. Nothing is saved when it throws.
        if (item.CurrentQuantity < dto.Quantity)
            throw new InvalidOperationException("Insufficient stock");

        var qtyBefore = item.CurrentQuantity;
        item.CurrentQuantity -= dto.Quantity;

        // A PatientId marks the movement as Dispensed; without one it is a plain StockOut.
        // ExaminationId is stored but does not affect the type.
        var transaction = new InventoryTransaction
        {
            InventoryItemId = dto.InventoryItemId,
            Type = dto.PatientId != null ? InventoryTransactionType.Dispensed : InventoryTransactionType.StockOut,
            Quantity = dto.Quantity,
            QuantityBefore = qtyBefore,
            QuantityAfter = item.CurrentQuantity,
            TransactionDate = DateTime.Now,
            Notes = dto.Notes,
            ReferenceNumber = dto.ReferenceNumber,
            PatientId = dto.PatientId,
            ExaminationId = dto.ExaminationId,
            PerformedBy = dto.PerformedBy
        };

        _context.Set<InventoryTransaction>().Add(transaction);
        await _context.SaveChangesAsync();

        // ReferenceNumber and PatientName are not filled here; GetTransactionsAsync returns both
        // from the stored row.
        return new InventoryTransactionDto
        {
            Id = transaction.Id,
            InventoryItemId = transaction.InventoryItemId,
            ItemName = item.Name,
            Type = transaction.Type.ToString(),
            Quantity = transaction.Quantity,
            QuantityBefore = transaction.QuantityBefore,
            QuantityAfter = transaction.QuantityAfter,
            TransactionDate = transaction.TransactionDate,
            Notes = transaction.Notes,
            PatientId = transaction.PatientId,
            PerformedBy = transaction.PerformedBy
        };
    }

    public async Task<InventoryTransactionDto> AdjustStockAsync(StockAdjustmentDto dto)
    {
        var item = await _context.Set<InventoryItem>().FindAsync(dto.InventoryItemId);
        if (item == null)
            throw new InvalidOperationException("Item not found");

        // NewQuantity is taken as the absolute count to set, not as a change, and is applied as
        // given.
        var qtyBefore = item.CurrentQuantity;
        // Quantity stores only the size of the change, and direction comes from before and after.
        // For example, 12 → 9 and 9 → 12 both record 3.
        var adjustment = dto.NewQuantity - item.CurrentQuantity;
        item.CurrentQuantity = dto.NewQuantity;

        // Setting the quantity it already has still records an Adjustment with Quantity 0. Notes
        // falls back to generated text only when null, so 12 to 9 gives "Stock adjustment: 12 →
        // 9", while an empty string is kept.
        var transaction = new InventoryTransaction
        {
            InventoryItemId = dto.InventoryItemId,
            Type = InventoryTransactionType.Adjustment,
            Quantity = Math.Abs(adjustment),
            QuantityBefore = qtyBefore,
            QuantityAfter = item.CurrentQuantity,
            TransactionDate = DateTime.Now,
            Notes = dto.Notes ?? $"Stock adjustment: {qtyBefore} → {dto.NewQuantity}",
            PerformedBy = dto.PerformedBy
        };

        _context.Set<InventoryTransaction>().Add(transaction);
        await _context.SaveChangesAsync();

        return new InventoryTransactionDto
        {
            Id = transaction.Id,
            InventoryItemId = transaction.InventoryItemId,
            ItemName = item.Name,
            Type = transaction.Type.ToString(),
            Quantity = transaction.Quantity,
            QuantityBefore = transaction.QuantityBefore,
            QuantityAfter = transaction.QuantityAfter,
            TransactionDate = transaction.TransactionDate,
            Notes = transaction.Notes,
            PerformedBy = transaction.PerformedBy
        };
    }

    #endregion

    #region Reports/Dashboard

    /// <summary>
    /// All items are loaded and every figure is computed in memory from that one list.
    /// </summary>
    public async Task<InventoryStatsDto> GetStatsAsync()
    {
        var items = await _context.Set<InventoryItem>().ToListAsync();
        // One timestamp is reused so that every expiry figure below is measured against the same
        // moment.
        var today = DateTime.Now;

        // LowStockItems counts inactive items too, unlike GetLowStockItemsAsync. A dated item
        // counts as expired at or before now, or as expiring soon when later but within 30 days,
        // never both. TotalStockValue sums quantity times unit cost, so 40 units at 2.50 add 100.
        // Null categories are grouped as "Uncategorized" and groups are sorted by value.
        // LowStockAlerts takes the first ten low items in load order; ExpiryAlerts takes the ten
        // earliest dates up to 30 days ahead, already expired ones included.
        var stats = new InventoryStatsDto
        {
            TotalItems = items.Count,
            ActiveItems = items.Count(i => i.IsActive),
            LowStockItems = items.Count(i => i.CurrentQuantity <= i.MinimumQuantity),
            ExpiringSoonItems = items.Count(i => i.ExpiryDate.HasValue && 
                i.ExpiryDate.Value <= today.AddDays(30) && i.ExpiryDate.Value > today),
            ExpiredItems = items.Count(i => i.ExpiryDate.HasValue && i.ExpiryDate.Value <= today),
            TotalStockValue = items.Sum(i => i.CurrentQuantity * i.UnitCost),
            StockByCategory = items
                .GroupBy(i => i.Category ?? "Uncategorized")
                .Select(g => new CategoryStockDto
                {
                    Category = g.Key,
                    ItemCount = g.Count(),
                    TotalValue = g.Sum(i => i.CurrentQuantity * i.UnitCost)
                })
                .OrderByDescending(c => c.TotalValue)
                .ToList(),
            LowStockAlerts = items
                .Where(i => i.CurrentQuantity <= i.MinimumQuantity)
                .Take(10)
                .Select(i => MapToDto(i))
                .ToList(),
            ExpiryAlerts = items
                .Where(i => i.ExpiryDate.HasValue && i.ExpiryDate.Value <= today.AddDays(30))
                .OrderBy(i => i.ExpiryDate)
                .Take(10)
                .Select(i => MapToDto(i))
                .ToList()
        };

        return stats;
    }

    /// <summary>
    /// Null categories are left out. The rest are de-duplicated and sorted.
    /// </summary>
    public async Task<List<string>> GetCategoriesAsync()
    {
        return await _context.Set<InventoryItem>()
            .Where(i => i.Category != null)
            .Select(i => i.Category!)
            .Distinct()
            .OrderBy(c => c)
            .ToListAsync();
    }

    public async Task<List<InventoryItemDto>> GetLowStockItemsAsync()
    {
        // Only active items at or below their minimum are returned, so an item exactly at its
        // minimum counts. The sort key is CurrentQuantity divided by MinimumQuantity, lowest
        // first; an item whose minimum is zero gets key 0 instead of a division by zero.
        return await _context.Set<InventoryItem>()
            .Where(i => i.CurrentQuantity <= i.MinimumQuantity && i.IsActive)
            .OrderBy(i => i.MinimumQuantity != 0 ? i.CurrentQuantity / i.MinimumQuantity : 0)
            .Select(i => MapToDto(i))
            .ToListAsync();
    }

    /// <summary>
    /// The days argument sets how far past the current local time the cutoff lies, and results come
    /// earliest expiry first.
    /// </summary>
    public async Task<List<InventoryItemDto>> GetExpiringSoonItemsAsync(int days = 30)
    {
        // There is no lower bound, so items already past expiry are included. Only active items
        // are returned.
        var cutoffDate = DateTime.Now.AddDays(days);
        return await _context.Set<InventoryItem>()
            .Where(i => i.ExpiryDate.HasValue && i.ExpiryDate.Value <= cutoffDate && i.IsActive)
            .OrderBy(i => i.ExpiryDate)
            .Select(i => MapToDto(i))
            .ToListAsync();
    }

    #endregion

    #region Mapping

    /// <summary>
    /// This copies every field one to one. A new field on InventoryItem must also be added here and
    /// in CreateItemAsync and UpdateItemAsync.
    /// </summary>
    private static InventoryItemDto MapToDto(InventoryItem item)
    {
        // Id is copied here, so every DTO returned by the read methods carries the stored key.
        return new InventoryItemDto
        {
            Id = item.Id,
            Code = item.Code,
            Name = item.Name,
            Description = item.Description,
            Category = item.Category,
            Unit = item.Unit,
            CurrentQuantity = item.CurrentQuantity,
            MinimumQuantity = item.MinimumQuantity,
            MaximumQuantity = item.MaximumQuantity,
            UnitCost = item.UnitCost,
            SellingPrice = item.SellingPrice,
            Supplier = item.Supplier,
            Location = item.Location,
            ExpiryDate = item.ExpiryDate,
            BatchNumber = item.BatchNumber,
            IsActive = item.IsActive,
            RequiresPrescription = item.RequiresPrescription
        };
    }

    #endregion
}
