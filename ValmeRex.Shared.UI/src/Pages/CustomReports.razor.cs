/*
 * Lists, edits, deletes and runs custom reports through an injected report service for signed-in
 * users. The list loads on initialization and reloads by calling OnInitializedAsync again after
 * each successful save and each delete. New and edit actions fill one shared form object and open
 * a dialog, which SaveReport closes only on success. Running a report stores its result for
 * display or shows the service's error in a snackbar.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

[Authorize]
public partial class CustomReports
{
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private ICustomReportService Service { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;

    private List<CustomReportDto> _reports = new();
    private CustomReportCreateUpdateDto _dto = new();
    private CustomReportResultDto? _reportResult;

    private bool _showDialog;

    protected override async Task OnInitializedAsync()
    {
        var result = await Service.GetAllAsync();
        // On a failed load the previous list is kept, so a failed reload leaves the old entries
        // instead of emptying the list.
        if (result.Valid)
        {
            _reports = result.Response!.ToList();
        }
    }

    private void NewReport()
    {
        _dto = new CustomReportCreateUpdateDto();
        _showDialog = true;
    }

    private void EditReport(CustomReportDto rpt)
    {
        // A fresh copy is built so form edits do not change the listed item before saving.
        _dto = new CustomReportCreateUpdateDto
        {
            Id = rpt.Id,
            Name = rpt.Name,
            Description = rpt.Description,
            EntityType = rpt.EntityType,
            ColumnsJson = rpt.ColumnsJson,
            FiltersJson = rpt.FiltersJson,
            IsPublic = rpt.IsPublic
        };
        _showDialog = true;
    }

    private async Task SaveReport()
    {
        var result = await Service.CreateOrUpdateAsync(_dto);
        if (result.Valid)
        {
            _showDialog = false;
            await OnInitializedAsync();
        }
    }

    private async Task DeleteReport(CustomReportDto rpt)
    {
        var confirmed = await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, rpt.Name);
        if (!confirmed)
        {
            return;
        }

        // The list is reloaded whatever the delete outcome.
        await Service.DeleteAsync(rpt.Id);
        await OnInitializedAsync();
    }

    private async Task RunReport(Guid id)
    {
        var result = await Service.RunReportAsync(id);
        if (result.Valid)
        {
            _reportResult = result.Response;
        }
        else
        {
            // Any earlier report result stays shown.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }
}
