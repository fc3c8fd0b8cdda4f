/*
 * Blazor page that shows clinic tasks as a board or as a status-filtered list, and lets the user
 * add, edit, delete and move tasks. LoadData fetches the board and then the list, and every
 * successful save, delete or move calls it again so both views stay in step. The form state lives
 * in _createDto, _editingTaskId and _dueDate. AddTask or EditTask must set that state before
 * SaveTask runs, and _editingTaskId decides whether SaveTask updates or creates. Helper switches
 * turn category, priority and status strings into labels, colors and tones, with a default for
 * unknown values.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Localize = ValmeRex.Shared.UI.AppStrings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Administration;

[Authorize]
[Route("/tasks")]
[Route("/task-management")]
public partial class Tasks : ComponentBase
{
    private List<ClinicTaskDto> _tasks = new();
    private TaskBoardDto? _board;
    private bool _isLoading = true;
    private bool _showForm;
    private string _viewMode = "board"; // "board" or "list"
    private ClinicTaskCreateDto? _createDto;
    /// <summary>
    /// Null means SaveTask creates a new task; a value means SaveTask updates the task with that
    /// id.
    /// </summary>
    private Guid? _editingTaskId;
    /// <summary>
    /// Kept apart from _createDto.DueDate and copied into it only when SaveTask runs.
    /// </summary>
    private DateTime? _dueDate;
    /// <summary>
    /// Only the list query uses this filter; the board is always fetched without it.
    /// </summary>
    private string? _statusFilter;

    [Inject] private IStringLocalizer<Localize> L { get; set; } = default!;
    [Inject] private ITaskService TaskService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        await LoadData();
    }

    private async Task LoadData()
    {
        // The finally block clears this flag even if a service call throws, though the exception
        // still propagates.
        _isLoading = true;
        try
        {
            // Load board data
            var boardResult = await TaskService.GetTaskBoardAsync();
            // When the result is not valid, the previous board is kept and no error is shown.
            if (boardResult.Valid && boardResult.Response is not null)
            {
                _board = boardResult.Response;
            }

            // Load list data
            var listResult = await TaskService.GetTasksAsync(status: _statusFilter);
            if (listResult.Valid && listResult.Response is not null)
            {
                _tasks = listResult.Response.ToList();
            }
        }
        finally
        {
            _isLoading = false;
        }
    }

    private async Task OnStatusFilterChanged(string? status)
    {
        _statusFilter = status;
        // Changing the filter reloads the board as well as the list.
        await LoadData();
    }

    // =================== Add / Edit ===================

    private void AddTask()
    {
        // A new task starts as Clinical with Normal priority, and with no due date until one is
        // picked.
        _createDto = new ClinicTaskCreateDto
        {
            Category = "Clinical",
            Priority = "Normal"
        };
        _editingTaskId = null;
        _dueDate = null;
        _showForm = true;
    }

    private void EditTask(ClinicTaskDto t)
    {
        // Builds a separate DTO so form edits do not change the displayed task until a save
        // succeeds and the data reloads.
        _createDto = new ClinicTaskCreateDto
        {
            Title = t.Title,
            Description = t.Description,
            Category = t.Category,
            Priority = t.Priority,
            DueDate = t.DueDate,
            AssignedToEmployeeId = t.AssignedToEmployeeId,
            PatientId = t.PatientId
        };
        _editingTaskId = t.Id;
        _dueDate = t.DueDate;
        _showForm = true;
    }

    private async Task SaveTask()
    {
        // A blank title returns silently and leaves the form open.
        if (_createDto is null || string.IsNullOrWhiteSpace(_createDto.Title))
        {
            return;
        }

        // With no date picked, the task is saved as due today; for example, a cleared picker
        // yields DateTime.Today.
        _createDto.DueDate = _dueDate ?? DateTime.Today;

        OperationResult<ClinicTaskDto> result;
        if (_editingTaskId.HasValue)
        {
            result = await TaskService.UpdateTaskAsync(_editingTaskId.Value, _createDto);
        }
        else
        {
            result = await TaskService.CreateTaskAsync(_createDto);
        }

        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            // The form closes only on success; on failure it stays open with the entered values
            // and shows the error.
            _showForm = false;
            await LoadData();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task DeleteTask(ClinicTaskDto t)
    {
        // If the user cancels the confirmation, the service is never called.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, t.Title))
        {
            return;
        }

        var result = await TaskService.DeleteTaskAsync(t.Id);
        if (result.Valid)
        {
            Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
            await LoadData();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// A move shows no success message; the reload alone shows the new status.
    /// </summary>
    private async Task MoveTask(ClinicTaskDto task, string status)
    {
        var result = await TaskService.UpdateTaskStatusAsync(task.Id, status);
        if (result.Valid)
        {
            await LoadData();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    // =================== Helpers ===================

    private string CategoryLabel(string? category) => category switch
    {
        "Clinical" => L["ClinicalCategory"],
        "Administrative" => L["AdministrativeCategory"],
        "FollowUp" => L["FollowUpCategory"],
        "LabResult" => L["LabResultCategory"],
        "Prescription" => L["PrescriptionCategory"],
        _ => L.Lookup(category)
    };

    /// <summary>
    /// Any priority other than Urgent, High or Normal, including null, falls back to Color.Default.
    /// </summary>
    private Color GetPriorityColor(string? priority) => priority switch
    {
        "Urgent" => Color.Error,
        "High" => Color.Warning,
        "Normal" => Color.Info,
        _ => Color.Default
    };

    private Color GetStatusColor(string? status) => status switch
    {
        "Completed" => Color.Success,
        "InProgress" => Color.Info,
        "Review" => Color.Warning,
        _ => Color.Default
    };

    /// <summary>
    /// Maps priorities the same way as GetPriorityColor, but to StatusTone, with Neutral as the
    /// fallback.
    /// </summary>
    private StatusTone GetPriorityTone(string? priority) => priority switch
    {
        "Urgent" => StatusTone.Danger,
        "High" => StatusTone.Warning,
        "Normal" => StatusTone.Info,
        _ => StatusTone.Neutral
    };

    private StatusTone GetStatusTone(string? status) => status switch
    {
        "Completed" => StatusTone.Success,
        "InProgress" => StatusTone.Info,
        "Review" => StatusTone.Warning,
        _ => StatusTone.Neutral
    };
}
