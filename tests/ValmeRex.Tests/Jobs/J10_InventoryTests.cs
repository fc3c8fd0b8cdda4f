/*
 * Exercises inventory stock movements, low-stock alerts, the barcode lookup page and purchase
 * requisitions through real services and bUnit-rendered pages. Each test creates its own clinic
 * and does all its work inside that tenant's callback, resolving services from the provider it is
 * given. The single-item assertions rely on the new clinic starting with no inventory, alerts or
 * requisitions. Page tests render components against that same provider, so records created
 * through services show up in the markup.
 */
using Bunit;
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Pages;
using ValmeRex.Shared.UI.Pages.Inventory;
using Xunit;

using static ValmeRex.Tests.Jobs.JobSteps;

namespace ValmeRex.Tests.Jobs;

/// <summary>
/// xUnit gives every class in this collection one shared ServerFixture and does not run those
/// classes in parallel with each other.
/// </summary>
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

            // Stocking in 50 at 5 each replaces the item's unit cost of 4. Taking 45 out then
            // leaves 5, which is below the minimum of 10.
            await inventory.StockInAsync(new StockInDto { InventoryItemId = item.Id, Quantity = 50m, UnitCost = 5m, PerformedBy = "Nurse" });
            await inventory.StockOutAsync(new StockOutDto { InventoryItemId = item.Id, Quantity = 45m, PerformedBy = "Nurse" });

            var moves = await inventory.GetTransactionsAsync(item.Id, 30);
            // Sorting by QuantityBefore makes the check independent of the order the service
            // returns: the stock-in goes 0 to 50, then the stock-out goes 50 to 5.
            Assert.Equal(
                [("StockIn", 0m, 50m), ("StockOut", 50m, 5m)],
                moves.OrderBy(t => t.QuantityBefore).Select(t => (t.Type, t.QuantityBefore, t.QuantityAfter)));
            var stored = Assert.Single(await inventory.GetAllItemsAsync());
            Assert.Equal((5m, 5m, true), (stored.CurrentQuantity, stored.UnitCost, stored.IsLowStock));
            Assert.Equal(item.Id, Assert.Single(await inventory.GetLowStockItemsAsync()).Id);
            var stats = await inventory.GetStatsAsync();
            // The total value is 5 on hand × the unit cost of 5 from the stock-in, which is 25. It
            // is not based on the original cost of 4.
            Assert.Equal((1, 1, 25m), (stats.TotalItems, stats.LowStockItems, stats.TotalStockValue));

            // The low-stock alerts page generates and lists the alerts.
            var alerts = sp.GetRequiredService<ILowStockAlertService>();
            Assert.True((await alerts.CheckAndGenerateAlertsAsync()).Valid);
            var alert = Assert.Single(Ok(await alerts.GetActiveAlertsAsync()));
            // The deficit is the threshold of 10 minus the 5 on hand.
            Assert.Equal(("Nitrile gloves", 5, 10, 20, 5), (alert.ItemName, alert.CurrentQuantity, alert.ReorderThreshold, alert.ReorderQuantity, alert.Deficit));

            await using var ui = Ui(sp);
            var page = ui.Render<LowStockAlerts>();
            // The page loads its data asynchronously, so the assertion is retried until the name
            // appears or 15 seconds pass.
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

            // Taking out 6 when only 5 are on hand must be rejected.
            await Assert.ThrowsAsync<InvalidOperationException>(() =>
                inventory.StockOutAsync(new StockOutDto { InventoryItemId = syringes.Id, Quantity = 6m }));
            // The failed stock-out changed nothing: the quantity is still 5 and the only
            // transaction is the stock-in.
            Assert.Equal(5m, (await inventory.GetAllItemsAsync()).Single(i => i.Id == syringes.Id).CurrentQuantity);
            Assert.Single(await inventory.GetTransactionsAsync(syringes.Id));

            var adjusted = await inventory.AdjustStockAsync(new StockAdjustmentDto { InventoryItemId = syringes.Id, NewQuantity = 3m });
            // Adjusting from 5 to 3 records Quantity as the size of the change, 2, together with
            // the before and after levels.
            Assert.Equal(("Adjustment", 2m, 5m, 3m), (adjusted.Type, adjusted.Quantity, adjusted.QuantityBefore, adjusted.QuantityAfter));

            var alerts = sp.GetRequiredService<ILowStockAlertService>();
            // Running the check twice proves that a second pass does not add a duplicate. Syringes
            // (3 against a minimum of 20) are the only item that qualifies.
            await alerts.CheckAndGenerateAlertsAsync();
            await alerts.CheckAndGenerateAlertsAsync();
            var open = Assert.Single(Ok(await alerts.GetActiveAlertsAsync()));
            Assert.Equal("Syringes", open.ItemName);

            // Acknowledged, it leaves the list; the next check raises it again while the item is still low.
            Assert.True((await alerts.AcknowledgeAlertAsync(open.Id)).Valid);
            Assert.Empty(Ok(await alerts.GetActiveAlertsAsync()));
            await alerts.CheckAndGenerateAlertsAsync();
            // The alert raised after acknowledgement is a new record with a new id, not the old
            // one reopened.
            Assert.NotEqual(open.Id, Assert.Single(Ok(await alerts.GetActiveAlertsAsync())).Id);
            // An unknown alert id comes back as an invalid result rather than an exception.
            Assert.False((await alerts.AcknowledgeAlertAsync(Guid.NewGuid())).Valid);
        });
    }

    [Fact]
    public async Task A_registered_barcode_is_found_by_the_lookup_fields_search_icon()
    {
        var clinic = await server.CreateClinicAsync("J10 Barcodes");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patientId = await CreatePatientAsync(sp, "Hany Scanned");
            Ok(await sp.GetRequiredService<IBarcodeService>().RegisterAsync(new BarcodeRegistrationCreateDto
            {
                BarcodeValue = "6221234567890", BarcodeType = "EAN13", EntityType = "Patient", EntityId = patientId
            }));
            await using var ui = Ui(sp);
            // The popover provider is rendered in the same context so MudBlazor popover-based
            // parts of the page can render.
            ui.Render<MudPopoverProvider>();
            var page = ui.Render<Barcodes>();

            // The code is typed (the field is not left) and the search icon is clicked.
            page.WaitForAssertion(() => page.Find(".mud-input-adornment button"), TimeSpan.FromSeconds(15));
            // Actions go through InvokeAsync so they run on the renderer's dispatcher.
            await page.InvokeAsync(() => page.Find("input").InputAsync(new ChangeEventArgs { Value = "6221234567890" }));
            await page.InvokeAsync(() => page.Find(".mud-input-adornment button").ClickAsync(new MouseEventArgs()));
            // The patient's name appearing shows that the lookup resolved the barcode to the
            // patient registered above.
            page.WaitForAssertion(() => Assert.Contains("Hany Scanned", page.Markup), TimeSpan.FromSeconds(15));
        });
    }

    [Fact]
    public async Task A_requisition_added_on_its_page_is_requested_by_the_signed_in_staff_and_can_be_approved()
    {
        var clinic = await server.CreateClinicAsync("J10 Requisitions");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var staff = await CreateStaffRecordAsync(sp, clinic, "Mona Storekeeper");
            var l = sp.GetRequiredService<IStringLocalizer<AppStrings>>();
            await using var ui = await SignedInUiAsync(sp, clinic);
            var page = ui.Render<PurchaseApprovals>();
            // Buttons are matched by their localized caption, so the test works in whatever
            // culture the localizer uses. First throws if no button has that caption.
            Task Click(string key) => page.InvokeAsync(() => page.FindAll("button").First(b => b.TextContent.Trim() == l[key].Value).ClickAsync(new()));

            // Add, a requisition number, Save.
            page.WaitForAssertion(() => Assert.Contains(l["NoPurchaseRequisitionsFound"].Value, page.Markup));
            await Click("Add");
            // The value is pushed straight into the first string text field through ValueChanged.
            // This relies on that field being the requisition number.
            await page.InvokeAsync(() => page.FindComponent<MudTextField<string>>().Instance.ValueChanged.InvokeAsync("REQ-1"));
            await Click("Save");
            var approvals = sp.GetRequiredService<IPurchaseApprovalService>();
            var requisition = Assert.Single(Ok(await approvals.GetRequisitionsAsync()));
            // The requester name is never entered in the form. It comes from the signed-in user's
            // staff record created at the start of the test.
            Assert.Equal(("REQ-1", "Mona Storekeeper"), (requisition.RequisitionNumber, requisition.RequestedByName));

            // The same staff record acts as approver, and the status read back afterwards must be
            // Approved.
            Ok(await approvals.ApproveOrRejectAsync(new PurchaseApprovalDto { PurchaseRequisitionId = requisition.Id, ApproverEmployeeId = staff.Id, Decision = PurchaseApprovalDecision.Approved }));
            Assert.Equal(PurchaseRequisitionStatus.Approved, Ok(await approvals.GetRequisitionByIdAsync(requisition.Id)).Status);
        });
    }
}
