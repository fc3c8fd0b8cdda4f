/*
 * Code-behind for a barcode page that looks up a barcode by value, registers a new one, lists the
 * barcodes of an entity and deactivates them. Each handler calls the injected service and keeps
 * its response only when the result is valid. Deactivate then reruns the entity search using the
 * search fields already entered.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace ValmeRex.Shared.UI.Pages;

public partial class Barcodes
{
    [Inject] private IBarcodeService Service { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

    private BarcodeLookupResultDto? _lookupResult;
    private BarcodeRegistrationDto? _registered;
    private List<BarcodeRegistrationDto>? _entityBarcodes;
    private string _lookupValue = string.Empty;
    private BarcodeRegistrationCreateDto _regDto = new BarcodeRegistrationCreateDto();
    private string _searchEntityType = string.Empty;
    private string _searchEntityIdStr = string.Empty;

    private async Task Lookup()
    {
        // A blank value skips the call and leaves the previous result showing.
        if (string.IsNullOrWhiteSpace(_lookupValue)) return;
        var result = await Service.LookupAsync(_lookupValue);
        _lookupResult = result.Valid ? result.Response : null;
    }

    private async Task Register()
    {
        var result = await Service.RegisterAsync(_regDto);
        _registered = result.Valid ? result.Response : null;
        // The form is cleared only on success, so failed input stays for correction.
        if (result.Valid) _regDto = new BarcodeRegistrationCreateDto();
    }

    private async Task SearchByEntity()
    {
        // If the type is blank or the id is not a valid Guid, nothing runs and the old list stays.
        if (!string.IsNullOrWhiteSpace(_searchEntityType) &&
            Guid.TryParse(_searchEntityIdStr, out var entityId))
        {
            var result = await Service.GetByEntityAsync(_searchEntityType, entityId);
            // A failed call gives an empty list rather than null.
            _entityBarcodes = result.Valid ? result.Response.ToList() : [];
        }
    }

    private async Task Deactivate(Guid id)
    {
        await Service.DeactivateAsync(id);
        // This refreshes the list with the current search fields.
        await SearchByEntity();
    }
}
