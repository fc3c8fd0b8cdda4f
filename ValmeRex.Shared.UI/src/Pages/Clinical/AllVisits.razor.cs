/*
 * Lists visits for a signed-in user, filtered by date range, employee and search text. On start it
 * sets the range to the last 30 days, loads active employees into an id-to-name lookup, and then
 * fetches visits, so names can be resolved when rows render. Every fetch goes through LoadData,
 * which runs one call at a time behind a one-slot semaphore. A visit's prescription can be sent to
 * the print service, and the outcome is shown as a snackbar.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Clinical;

[Authorize]
[Route("/all-visits")]
[Authorize]
public partial class AllVisits : ComponentBase
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private HostMode HostMode { get; set; } = null!;
    [Inject] private IReportPrintService ReportPrintService { get; set; } = null!;
    [Inject] private IEmployeeService EmployeeService { get; set; } = null!;
    [Inject] private IExaminationService ExaminationService { get; set; } = null!;

    private List<ExaminationDto> _visits = [];
    private List<EmployeeDto> _employees = [];
    private Dictionary<Guid, string> _employeeNames = [];
    private bool _isLoading = true;
    private Guid? _printingId;
    private string _searchTerm = "";
    private Guid? _filterEmployeeId = null;
    private DateRange? _dateRange;
    /// <summary>
    /// Allows one LoadData at a time, so a second call waits and its result replaces the first.
    /// </summary>
    private readonly SemaphoreSlim _loadLock = new(1, 1);

    protected override async Task OnInitializedAsync()
    {
        _dateRange = new DateRange(DateTime.Today.AddDays(-30), DateTime.Today);
        await LoadEmployees();
        await LoadData();
    }

    private async Task LoadEmployees()
    {
        var empResult = await EmployeeService.GetActiveEmployeesAsync();
        if (empResult.Valid && empResult.Response != null)
        {
            // On a failed or empty response the lists stay empty, and GetEmployeeName returns "-".
            _employees = [.. empResult.Response.OrderBy(e => e.Name)];
            _employeeNames = _employees.ToDictionary(e => e.Id, e => e.Name);
        }
    }

    private async Task LoadData()
    {
        await _loadLock.WaitAsync();
        try
        {
            _isLoading = true;
            // Renders the loading state before the service call is awaited.
            await InvokeAsync(StateHasChanged);

            var resultVisits = await ExaminationService.GetAllVisitsAsync(new()
            {
                FromDate = _dateRange?.Start,
                ToDate = _dateRange?.End?.AddDays(1),
                EmployeeId = _filterEmployeeId,
                SearchTerm = string.IsNullOrWhiteSpace(_searchTerm) ? null : _searchTerm
            });

            _visits = resultVisits.Valid && resultVisits.Response != null 
                ? [.. resultVisits.Response] 
                : [];
        }
        finally
        {
            _isLoading = false;
            _loadLock.Release();
        }
    }

    private async Task OnSearchChanged(string term)
    {
        _searchTerm = term;
        await LoadData();
    }

    private void OnEmployeeFilterChanged(Guid? value)
    {
        // Only stores the value, which is used on the next LoadData call.
        _filterEmployeeId = value;
    }

    private void OnDateRangeChanged(DateRange? value)
    {
        _dateRange = value;
    }

    private string GetEmployeeName(Guid? employeeId)
    {
        if (employeeId == null) return "-";
        return _employeeNames.TryGetValue(employeeId.Value, out var name) ? name : "-";
    }

    private async Task PrintPrescription(Guid examinationId)
    {
        // Marks which visit is printing until the finally block clears it, even if printing
        // throws.
        _printingId = examinationId;
        try
        {
            var print = await ReportPrintService.PrintAsync("Prescription", examinationId);
            Snackbar.Add(
                print.Valid ? L["SentToPrinter"].Value : L.ServerMessage(print.Errors.FirstOrDefault() ?? L["PrintFailed"].Value),
                print.Valid ? Severity.Success : Severity.Error);
        }
        catch (Exception)
        {
            Snackbar.Add(L["PrintFailed"].Value, Severity.Error);
        }
        finally
        {
            _printingId = null;
        }
    }
}
