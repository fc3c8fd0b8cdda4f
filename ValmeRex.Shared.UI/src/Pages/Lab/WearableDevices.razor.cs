/*
 * Code-behind for a page that looks up a patient's wearable devices and deactivates them after
 * confirmation. Search parses the typed text as a Guid, fetches the devices and replaces the shown
 * list. Delete asks the user to confirm, deactivates the device through the service and drops its
 * row. Service failures appear as error snackbars.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Lab;

public partial class WearableDevices
{
    [Inject] IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] IDialogService DialogService { get; set; } = default!;
    [Inject] ISnackbar Snackbar { get; set; } = default!;
    [Inject] IWearableDeviceService DeviceService { get; set; } = default!;

    List<WearableDeviceDto> _items = new();
    string _patientSearch = "";
    bool _isLoading = false;

    async Task Search()
    {
        // Any text that is not a Guid, including the empty initial value, stops here with a
        // warning and no service call.
        if (!Guid.TryParse(_patientSearch, out var patientId))
        {
            Snackbar.Add(L["InvalidPatientId"], Severity.Warning);
            return;
        }

        _isLoading = true;
        var result = await DeviceService.GetPatientDevicesAsync(patientId);

        if (result.Valid)
            _items = result.Response?.ToList() ?? new();
        else
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);

        _isLoading = false;
    }

    async Task Delete(Guid id)
    {
        // The dialog gets a null name when no listed item has this id.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, _items.FirstOrDefault(x => x.Id == id)?.DeviceName))
            return;

        var res = await DeviceService.DeactivateDeviceAsync(id);
        if (res.Valid)
        {
            // The list is updated locally instead of reloaded, and only after the service reports
            // success.
            _items.RemoveAll(x => x.Id == id);
            Snackbar.Add(L["Deleted"], Severity.Success);
        }
        else
        {
            Snackbar.Add(res.GetErrorMessage(), Severity.Error);
        }
    }
}
