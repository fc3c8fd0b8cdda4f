using Bunit;
using MudBlazor.Services;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Pages;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

using static ValmeRex.Tests.Jobs.JobSteps;

namespace ValmeRex.Tests.Jobs;

[Collection(ServerCollection.Name)]
public sealed class J10_InventoryTests(ServerFixture server)
{
    [Fact]
    public async Task Stock_moves_with_transactions_and_low_stock_raises_an_alert()
    {
        var clinic = await server.CreateClinicAsync("J10 Clinic");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var inventory = sp.GetRequiredService<IInventoryService>();
            var item = await inventory.CreateItemAsync(new InventoryItemDto
            {
                Code = "GLV-01", Name = "Nitrile gloves", Category = "Consumables", Unit = "box", MinimumQuantity = 10m, UnitCost = 4m, IsActive = true
            });

            await inventory.StockInAsync(new StockInDto { InventoryItemId = item.Id, Quantity = 50m, UnitCost = 5m, PerformedBy = "Nurse" });
            await inventory.StockOutAsync(new StockOutDto { InventoryItemId = item.Id, Quantity = 45m, PerformedBy = "Nurse" });

            var moves = await inventory.GetTransactionsAsync(item.Id, 30);
            Assert.Equal(
                [("StockIn", 0m, 50m), ("StockOut", 50m, 5m)],
                moves.OrderBy(t => t.QuantityBefore).Select(t => (t.Type, t.QuantityBefore, t.QuantityAfter)));
            var stored = Assert.Single(await inventory.GetAllItemsAsync());
            Assert.Equal((5m, 5m, true), (stored.CurrentQuantity, stored.UnitCost, stored.IsLowStock));
            Assert.Equal(item.Id, Assert.Single(await inventory.GetLowStockItemsAsync()).Id);
            var stats = await inventory.GetStatsAsync();
            Assert.Equal((1, 1, 25m), (stats.TotalItems, stats.LowStockItems, stats.TotalStockValue));

            // The low-stock alerts page generates and lists the alerts.
            var alerts = sp.GetRequiredService<ILowStockAlertService>();
            Assert.True((await alerts.CheckAndGenerateAlertsAsync()).Valid);
            var alert = Assert.Single(Ok(await alerts.GetActiveAlertsAsync()));
            Assert.Equal(("Nitrile gloves", 5, 10, 20, 5), (alert.ItemName, alert.CurrentQuantity, alert.ReorderThreshold, alert.ReorderQuantity, alert.Deficit));

            await using var ui = new BunitContext();
            ui.JSInterop.Mode = JSRuntimeMode.Loose;
            ui.Services.AddMudServices();
            ui.Services.AddFallbackServiceProvider(sp);
            var page = ui.Render<LowStockAlerts>();
            page.WaitForAssertion(() => Assert.Contains("Nitrile gloves", page.Markup), TimeSpan.FromSeconds(15));
        });
    }

    [Fact]
    public async Task Stock_cannot_go_below_zero_and_one_open_alert_is_kept_per_item()
    {
        var clinic = await server.CreateClinicAsync("J10 Rules");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var inventory = sp.GetRequiredService<IInventoryService>();
            var syringes = await inventory.CreateItemAsync(new InventoryItemDto { Code = "SYR", Name = "Syringes", MinimumQuantity = 20m, IsActive = true });
            // An item without a minimum is never alerted, even at zero.
            await inventory.CreateItemAsync(new InventoryItemDto { Code = "MSK", Name = "Masks", MinimumQuantity = 0m, IsActive = true });
            await inventory.StockInAsync(new StockInDto { InventoryItemId = syringes.Id, Quantity = 5m });

            await Assert.ThrowsAsync<InvalidOperationException>(() =>
                inventory.StockOutAsync(new StockOutDto { InventoryItemId = syringes.Id, Quantity = 6m }));
            Assert.Equal(5m, (await inventory.GetAllItemsAsync()).Single(i => i.Id == syringes.Id).CurrentQuantity);
            Assert.Single(await inventory.GetTransactionsAsync(syringes.Id));

            var adjusted = await inventory.AdjustStockAsync(new StockAdjustmentDto { InventoryItemId = syringes.Id, NewQuantity = 3m });
            Assert.Equal(("Adjustment", 2m, 5m, 3m), (adjusted.Type, adjusted.Quantity, adjusted.QuantityBefore, adjusted.QuantityAfter));

            var alerts = sp.GetRequiredService<ILowStockAlertService>();
            await alerts.CheckAndGenerateAlertsAsync();
            await alerts.CheckAndGenerateAlertsAsync();
            var open = Assert.Single(Ok(await alerts.GetActiveAlertsAsync()));
            Assert.Equal("Syringes", open.ItemName);

            // Acknowledged, it leaves the list; the next check raises it again while the item is still low.
            Assert.True((await alerts.AcknowledgeAlertAsync(open.Id)).Valid);
            Assert.Empty(Ok(await alerts.GetActiveAlertsAsync()));
            await alerts.CheckAndGenerateAlertsAsync();
            Assert.NotEqual(open.Id, Assert.Single(Ok(await alerts.GetActiveAlertsAsync())).Id);
            Assert.False((await alerts.AcknowledgeAlertAsync(Guid.NewGuid())).Valid);
        });
    }
}
