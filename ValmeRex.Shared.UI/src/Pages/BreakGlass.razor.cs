/*
 * Shows break-glass access logs, lets the user search patients and file an access request, and
 * lets the user review or revoke logged entries. The log list is loaded on initialization, and
 * each action reloads it from the service. The request form is kept in `_dto`, and `_showDialog`
 * controls whether the dialog is open.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

[Authorize]
public partial class BreakGlass : ComponentBase
{
    [Inject] private IPatientService PatientService { get; set; } = null!;
    [Inject] private IBreakGlassService Service { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private AppSessionState Session { get; set; } = null!;

    /// <summary>
    /// Replaced only when the service returns a valid result, so a failed load keeps the previous
    /// list.
    /// </summary>
    private List<BreakGlassAccessDto> _logs = [];
    private BreakGlassCreateDto _dto = new();
    private PatientDto? _selectedPatient;
    private bool _showDialog;

    protected override async Task OnInitializedAsync()
    {
        await LoadData();
    }

    private async Task LoadData()
    {
        var result = await Service.GetAccessLogsAsync();
        if (result.Valid)
        {
            _logs = result.Response.ToList();
        }
    }

    private async Task<IEnumerable<PatientDto>> SearchPatients(string? value, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            // Blank or whitespace input returns no matches without calling the service.
            return [];
        }

        var result = await PatientService.SearchPatientsAsync(value, ct);
        return result.Valid ? result.Response : [];
    }

    private async Task RequestAccess()
    {
        // If no user is signed in, a null id is passed.
        var result = await Service.RequestAccessAsync(_dto, Session.CurrentUser?.Id);
        if (result.Valid)
        {
            _showDialog = false;
            // Runs only on success, so a failed request keeps the entered values and leaves the
            // dialog open.
            _dto = new();
            await LoadData();
        }
    }

    private async Task ReviewAccess(Guid id)
    {
        // The result is ignored, and the list reloads either way.
        await Service.ReviewAccessAsync(id, "Reviewed");
        await LoadData();
    }

    private async Task RevokeAccess(Guid id)
    {
        await Service.RevokeAccessAsync(id);
        await LoadData();
    }
}
