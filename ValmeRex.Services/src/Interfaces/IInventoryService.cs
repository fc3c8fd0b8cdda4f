using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Contract for inventory item CRUD and stock-movement operations:
/// items in and out of a clinic stock, expiry tracking, and a
/// dashboard summary.
/// </summary>
[RemoteService(RemoteAccess.FrontDesk)]
public interface IInventoryService
{
    Task<List<InventoryItemDto>> GetAllItemsAsync();
    /// <summary>
    /// Inventory items use int ids, unlike the Guid ids used by the other clinic services.
    /// </summary>
    Task<InventoryItemDto> GetItemByIdAsync(int id);
    Task<List<InventoryItemDto>> SearchItemsAsync(string searchTerm, string category = null);
    Task<InventoryItemDto> CreateItemAsync(InventoryItemDto item);
    Task<InventoryItemDto> UpdateItemAsync(InventoryItemDto item);
    Task<bool> DeleteItemAsync(int id);
    /// <summary>
    /// Both filters are nullable. days defaults to 30, the same default as
    /// GetExpiringSoonItemsAsync.
    /// </summary>
    Task<List<InventoryTransactionDto>> GetTransactionsAsync(Guid? itemId = null, int? days = 30);
    Task<InventoryTransactionDto> StockInAsync(StockInDto dto);
    Task<InventoryTransactionDto> StockOutAsync(StockOutDto dto);
    Task<InventoryTransactionDto> AdjustStockAsync(StockAdjustmentDto dto);
    Task<InventoryStatsDto> GetStatsAsync();
    Task<List<string>> GetCategoriesAsync();
    Task<List<InventoryItemDto>> GetLowStockItemsAsync();
    Task<List<InventoryItemDto>> GetExpiringSoonItemsAsync(int days = 30);
}
