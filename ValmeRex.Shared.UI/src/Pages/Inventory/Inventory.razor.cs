/*
 * Code-behind for a signed-in inventory page that lists items, recent transactions, categories and
 * stats from the inventory service, filters items by search text and category, creates or edits
 * items, and records stock coming in and going out. Each dialog is shown by its own bool flag: an
 * Open method fills a DTO that the markup binds to, and the matching action sends that DTO to the
 * service, hides the dialog and reloads everything. Every service call is wrapped so failures
 * become localized error snackbars and do not escape the page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Shared.UI.Components.Primitives;

namespace ValmeRex.Shared.UI.Pages.Inventory;

[Authorize]
public partial class Inventory
{
    [Inject] private CurrencyFormatter Money { get; set; } = null!;
    [Inject] private AppSessionState Session { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IInventoryService InventoryService { get; set; } = null!;

    /// <summary>
    /// Bound by the page markup, and replaced whole by LoadData or SearchItems rather than changed
    /// in place.
    /// </summary>
    private List<InventoryItemDto> _items = new();
    private List<InventoryTransactionDto> _transactions = new();
    private List<string> _categories = new();
    private InventoryStatsDto? _stats;
    private bool _loading;
    private string? _selectedCategory;
    private string _searchTerm = "";
    
    private bool _showItemDialog;
    private bool _showStockInDialog;
    private bool _showStockOutDialog;
    
    private InventoryItemDto _editingItem = new();
    private InventoryItemDto? _selectedItem;
    private StockInDto _stockInDto = new();
    private StockOutDto _stockOutDto = new();
    private DateTime? _stockInExpiryDate;

    protected override async Task OnInitializedAsync()
    {
        await LoadData();
    }

    /// <summary>
    /// The four calls run one after another, so if one throws, the fields set before it keep their
    /// new values and the later ones keep their old values.
    /// </summary>
    private async Task LoadData()
    {
        _loading = true;
        try
        {
            // This is the unfiltered list, while _searchTerm and _selectedCategory keep whatever
            // the user last chose.
            _items = await InventoryService.GetAllItemsAsync();
            _transactions = await InventoryService.GetTransactionsAsync(null, 30);
            _categories = await InventoryService.GetCategoriesAsync();
            _stats = await InventoryService.GetStatsAsync();
        }
        catch (Exception ex)
        {
            Snackbar.Add(L["ErrorLoadingData", ex.Message], Severity.Error);
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// Every change to the search text or category runs a fresh server query with both current
    /// filters together.
    /// </summary>
    private async Task OnInventorySearchChanged(string term)
    {
        _searchTerm = term;
        await SearchItems();
    }

    private async Task OnCategoryChanged(string category)
    {
        _selectedCategory = category;
        await SearchItems();
    }

    private async Task SearchItems()
    {
        _loading = true;
        try
        {
            _items = await InventoryService.SearchItemsAsync(_searchTerm, _selectedCategory);
        }
        catch (Exception ex)
        {
            Snackbar.Add(L["ErrorSearching", ex.Message], Severity.Error);
        }
        finally
        {
            _loading = false;
        }
    }

    private void OpenNewItemDialog()
    {
        // A new DTO leaves Id as Guid.Empty, which SaveItem relies on to choose creating over
        // updating.
        _editingItem = new InventoryItemDto { IsActive = true };
        _showItemDialog = true;
    }

    private void OpenEditItemDialog(InventoryItemDto item)
    {
        // Edits go to a copy, so closing the dialog without saving leaves the listed row
        // untouched. Fields not copied here, such as ExpiryDate, keep their defaults in the copy.
        _editingItem = new InventoryItemDto
        {
            Id = item.Id,
            Code = item.Code,
            Name = item.Name,
            Description = item.Description,
            Category = item.Category,
            Unit = item.Unit,
            MinimumQuantity = item.MinimumQuantity,
            UnitCost = item.UnitCost,
            SellingPrice = item.SellingPrice,
            Supplier = item.Supplier,
            Location = item.Location,
            IsActive = item.IsActive,
            RequiresPrescription = item.RequiresPrescription
        };
        _showItemDialog = true;
    }

    private async Task SaveItem()
    {
        try
        {
            // Items from OpenNewItemDialog leave Id unset, so they take the create path; any
            // other Id is treated as an existing item.
            if (_editingItem.Id != Guid.Empty)
            {
                await InventoryService.UpdateItemAsync(_editingItem);
                Snackbar.Add(L["ItemUpdatedSuccessfully"], Severity.Success);
            }
            else
            {
                await InventoryService.CreateItemAsync(_editingItem);
                Snackbar.Add(L["ItemCreatedSuccessfully"], Severity.Success);
            }
            
            // The dialog closes only after the service call succeeds, so on an error it stays open
            // with the user's input intact.
            _showItemDialog = false;
            await LoadData();
        }
        catch (Exception ex)
        {
            Snackbar.Add(L["ErrorSavingItem", ex.Message], Severity.Error);
        }
    }

    private void OpenStockInDialog(InventoryItemDto item)
    {
        _selectedItem = item;
        // The unit cost is prefilled from the item, and PerformedBy falls back to a localized
        // label when the session has no current user.
        _stockInDto = new StockInDto 
        { 
            InventoryItemId = item.Id,
            UnitCost = item.UnitCost,
            PerformedBy = Session.CurrentUser?.DisplayName ?? L["CurrentUserLabel"]
        };
        // The expiry date is kept in its own nullable field and only copied into the DTO when
        // StockIn runs. For example, an item that expires on a given day opens the dialog showing
        // that date, and clearing it sends null.
        _stockInExpiryDate = item.ExpiryDate;
        _showStockInDialog = true;
    }

    private async Task StockIn()
    {
        try
        {
            _stockInDto.ExpiryDate = _stockInExpiryDate;
            await InventoryService.StockInAsync(_stockInDto);
            Snackbar.Add(L["StockAddedSuccessfully"], Severity.Success);
            // As in SaveItem, the dialog stays open if the stock-in fails.
            _showStockInDialog = false;
            await LoadData();
        }
        catch (Exception ex)
        {
            Snackbar.Add(L["ErrorAddingStock", ex.Message], Severity.Error);
        }
    }

    private void OpenStockOutDialog(InventoryItemDto item)
    {
        _selectedItem = item;
        _stockOutDto = new StockOutDto 
        { 
            InventoryItemId = item.Id,
            PerformedBy = Session.CurrentUser?.DisplayName ?? L["CurrentUserLabel"]
        };
        _showStockOutDialog = true;
    }

    private async Task StockOut()
    {
        try
        {
            await InventoryService.StockOutAsync(_stockOutDto);
            Snackbar.Add(L["StockRemovedSuccessfully"], Severity.Success);
            _showStockOutDialog = false;
            await LoadData();
        }
        catch (Exception ex)
        {
            Snackbar.Add(L["ErrorRemovingStock", ex.Message], Severity.Error);
        }
    }

    /// <summary>
    /// An empty or null value returns every category. Otherwise the match is a case-insensitive
    /// substring, so "med" matches "Medication".
    /// </summary>
    private Task<IEnumerable<string>> SearchCategories(string value, CancellationToken token)
    {
        if (string.IsNullOrEmpty(value))
            return Task.FromResult<IEnumerable<string>>(_categories);
            
        return Task.FromResult<IEnumerable<string>>(_categories.Where(c => c.Contains(value, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// The type strings must match the ones in GetLocalizedTransactionType. Expired and Damaged
    /// share the Danger tone, and any other value falls back to Muted.
    /// </summary>
    private StatusTone GetTransactionTone(string type) => type switch
    {
        "StockIn" => StatusTone.Success,
        "StockOut" => StatusTone.Warning,
        "Dispensed" => StatusTone.Info,
        "Adjustment" => StatusTone.Brand,
        "Return" => StatusTone.Neutral,
        "Expired" or "Damaged" => StatusTone.Danger,
        _ => StatusTone.Muted,
    };

    /// <summary>
    /// An unknown type is shown as its raw string, so a new transaction type still shows up in the
    /// list without a translation.
    /// </summary>
    private string GetLocalizedTransactionType(string type) => type switch
    {
        "StockIn" => L["TransactionTypeStockIn"],
        "StockOut" => L["TransactionTypeStockOut"],
        "Dispensed" => L["TransactionTypeDispensed"],
        "Adjustment" => L["TransactionTypeAdjustment"],
        "Return" => L["TransactionTypeReturn"],
        "Expired" => L["TransactionTypeExpired"],
        "Damaged" => L["TransactionTypeDamaged"],
        _ => type
    };
}
