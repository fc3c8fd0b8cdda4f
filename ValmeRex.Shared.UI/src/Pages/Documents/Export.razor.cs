/*
 * Lets users in three roles export one kind of record to a downloadable file. The user picks a
 * data type, which LoadColumns uses to fetch its columns and select them all; the two toggle
 * methods then edit that selection and keep the select-all flag matching it. ExportData packs the
 * choices into a request, sends it to the service method for that type, and hands the returned
 * bytes to JavaScript as base64 for download, reporting the outcome through a snackbar.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Shared.UI.Pages.Documents;

[Authorize(Roles = "Administrator,Doctor,Receptionist")]
public partial class Export : ComponentBase
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IExportService ExportService { get; set; } = default!;

    private string _entityType = "";
    private string _format = "CSV";
    private DateTime? _fromDate;
    private DateTime? _toDate;
    private bool _loading;
    private ExportResultDto? _lastExport;

    private List<string> _availableColumns = new();
    private List<string> _selectedColumns = new();
    private bool _selectAllColumns = true;

    private async Task LoadColumns()
    {
        // With no type chosen, the column lists from any earlier load stay as they were.
        if (string.IsNullOrEmpty(_entityType))
        {
            return;
        }

        try
        {
            _availableColumns = await ExportService.GetAvailableColumnsAsync(_entityType);
            // A copy, so clearing or removing selected columns leaves the available list intact.
            _selectedColumns = new List<string>(_availableColumns);
            _selectAllColumns = true;
        }
        catch (Exception ex)
        {
            // On failure both lists keep their previous contents.
            Snackbar.Add(L["ErrorLoadingColumns", ex.Message], Severity.Error);
        }
    }

    private void ToggleAllColumns(bool selected)
    {
        _selectAllColumns = selected;
        if (selected)
        {
            _selectedColumns = new List<string>(_availableColumns);
        }
        else
        {
            _selectedColumns.Clear();
        }
    }

    private void ToggleColumn(string column, bool selected)
    {
        if (selected && !_selectedColumns.Contains(column))
        {
            _selectedColumns.Add(column);
        }
        else if (!selected && _selectedColumns.Contains(column))
        {
            _selectedColumns.Remove(column);
        }

        // With 5 columns available, unticking one leaves 4, so the flag turns off; ticking it
        // again restores 5 and turns it on.
        _selectAllColumns = _selectedColumns.Count == _availableColumns.Count;
    }

    private async Task ExportData()
    {
        if (string.IsNullOrEmpty(_entityType))
        {
            Snackbar.Add(L["PleaseSelectDataTypeToExport"], Severity.Warning);
            return;
        }

        // Set before the try so the finally below clears it whether the export succeeds or throws.
        _loading = true;

        try
        {
            // An empty selection falls back to every available column rather than sending none.
            var request = new ExportRequestDto
            {
                EntityType = _entityType,
                Format = _format,
                FromDate = _fromDate,
                ToDate = _toDate,
                Columns = _selectedColumns.Any() ? _selectedColumns : _availableColumns
            };

            // Any other type throws here, which the catch turns into an error snackbar.
            ExportResultDto result = _entityType switch
            {
                "Patients" => await ExportService.ExportPatientsAsync(request),
                "Bookings" => await ExportService.ExportBookingsAsync(request),
                "Examinations" => await ExportService.ExportExaminationsAsync(request),
                "Billing" => await ExportService.ExportBillingAsync(request),
                "Inventory" => await ExportService.ExportInventoryAsync(request),
                _ => throw new InvalidOperationException(L["UnknownEntityType"])
            };

            _lastExport = result;

            // Convert bytes to base64 for download
            var base64 = Convert.ToBase64String(result.Data);
            
            // Trigger download via JS
            await JS.InvokeVoidAsync("downloadFile", result.FileName, result.ContentType, base64);

            Snackbar.Add(L["ExportCompleted", result.RecordCount], Severity.Success);
        }
        catch (Exception ex)
        {
            Snackbar.Add(L["ErrorExportingData", ex.Message], Severity.Error);
        }
        finally
        {
            _loading = false;
        }
    }
}
