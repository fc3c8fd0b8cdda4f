/*
 * Serves clinic tasks through one repository. Reads load each task with its assigned employee,
 * creating user and patient, then map the rows to DTOs with enum values written as names. Create,
 * update and status changes save through the repository and then reload the task with those
 * relations, so the returned DTO carries the display names. Every public method wraps its work in
 * try/catch and turns any exception into a failed OperationResult holding the message, so callers
 * check the result instead of catching. A missing task produces a not-found error rather than a
 * failure.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class TaskService : ITaskService
{
    /// <summary>
    /// The repository is the class's only state. Every method reads through Query() or GetByIdAsync
    /// and writes through AddAsync or UpdateAsync.
    /// </summary>
    private readonly IRepository<ClinicTask> _taskRepository;

    public TaskService(IRepository<ClinicTask> taskRepository)
    {
        _taskRepository = taskRepository;
    }

    public async Task<OperationResult<IEnumerable<ClinicTaskDto>>> GetTasksAsync(
        string? status = null,
        Guid? assignedTo = null,
        string? category = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // MapToDto reads these navigations for the three name fields. AsQueryable widens the
            // include chain to IQueryable so that the Where results below can be assigned back to
            // query.
            var query = _taskRepository.Query()
                .Include(t => t.AssignedToEmployee)
                .Include(t => t.CreatedByUser)
                .Include(t => t.Patient)
                .AsQueryable();

            if (!string.IsNullOrEmpty(status) && Enum.TryParse<ClinicTaskStatus>(status, out var statusEnum))
                query = query.Where(t => t.Status == statusEnum);

            if (assignedTo.HasValue)
                query = query.Where(t => t.AssignedToEmployeeId == assignedTo.Value);

            if (!string.IsNullOrEmpty(category) && Enum.TryParse<TaskCategory>(category, out var catEnum))
                query = query.Where(t => t.Category == catEnum);

            // The query runs here, newest first. The DTO mapping on the next line then runs in
            // memory over the loaded list.
            var tasks = await query.OrderByDescending(t => t.CreatedAt).ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<ClinicTaskDto>>.Success(tasks.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ClinicTaskDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Builds a four-column board from every task that is not Cancelled, optionally limited to one
    /// employee.
    /// </summary>
    public async Task<OperationResult<TaskBoardDto>> GetTaskBoardAsync(
        Guid? assignedTo = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var query = _taskRepository.Query()
                .Include(t => t.AssignedToEmployee)
                .Include(t => t.CreatedByUser)
                .Include(t => t.Patient)
                .Where(t => t.Status != ClinicTaskStatus.Cancelled);

            if (assignedTo.HasValue)
                query = query.Where(t => t.AssignedToEmployeeId == assignedTo.Value);

            // Sorting once in the database keeps this order inside each column: highest priority
            // first, by the enum's underlying value, then earliest due date.
            var tasks = await query.OrderByDescending(t => t.Priority).ThenBy(t => t.DueDate).ToListAsync(cancellationToken);

            // Each column filters the already sorted list, so the order from the query is kept
            // within the column.
            var board = new TaskBoardDto
            {
                Todo = tasks.Where(t => t.Status == ClinicTaskStatus.Todo).Select(MapToDto).ToList(),
                InProgress = tasks.Where(t => t.Status == ClinicTaskStatus.InProgress).Select(MapToDto).ToList(),
                Review = tasks.Where(t => t.Status == ClinicTaskStatus.Review).Select(MapToDto).ToList(),
                Completed = tasks.Where(t => t.Status == ClinicTaskStatus.Completed).Select(MapToDto).ToList()
            };

            return OperationResult<TaskBoardDto>.Success(board);
        }
        catch (Exception ex)
        {
            return OperationResult<TaskBoardDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// FirstOrDefaultAsync yields null when no task has this id, which leads to the not-found
    /// branch.
    /// </summary>
    public async Task<OperationResult<ClinicTaskDto>> GetTaskByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var task = await _taskRepository.Query()
                .Include(t => t.AssignedToEmployee)
                .Include(t => t.CreatedByUser)
                .Include(t => t.Patient)
                .FirstOrDefaultAsync(t => t.Id == id, cancellationToken);

            if (task is null)
            {
                // The not-found case is recorded on a fresh result through AddNotFoundError with
                // the entity name, rather than through Failure with an exception message.
                var nfr = new OperationResult<ClinicTaskDto>();
                nfr.AddNotFoundError("ClinicTask");
                return nfr;
            }

            return OperationResult<ClinicTaskDto>.Success(MapToDto(task));
        }
        catch (Exception ex)
        {
            return OperationResult<ClinicTaskDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ClinicTaskDto>> CreateTaskAsync(
        ClinicTaskCreateDto dto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var task = new ClinicTask
            {
                Title = dto.Title.Trim(),
                Description = dto.Description?.Trim(),
                Category = Enum.TryParse<TaskCategory>(dto.Category, out var cat) ? cat : TaskCategory.Other,
                Priority = Enum.TryParse<TaskPriorityLevel>(dto.Priority, out var pri) ? pri : TaskPriorityLevel.Medium,
                Status = ClinicTaskStatus.Todo,
                AssignedToEmployeeId = dto.AssignedToEmployeeId,
                DueDate = dto.DueDate,
                PatientId = dto.PatientId,
                RelatedEntityType = dto.RelatedEntityType,
                RelatedEntityId = dto.RelatedEntityId,
                Notes = dto.Notes?.Trim()
            };

            // The Id comes from the entity that AddAsync returns, and the reload below uses it.
            var created = await _taskRepository.AddAsync(task, cancellationToken);

            // The task is reloaded with its includes so the response has the employee, creator and
            // patient names.
            var loaded = await _taskRepository.Query()
                .Include(t => t.AssignedToEmployee)
                .Include(t => t.CreatedByUser)
                .Include(t => t.Patient)
                .FirstOrDefaultAsync(t => t.Id == created.Id, cancellationToken);

            return OperationResult<ClinicTaskDto>.Success(MapToDto(loaded!));
        }
        catch (Exception ex)
        {
            return OperationResult<ClinicTaskDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Replaces every editable field from the create DTO, so a null optional value clears the
    /// stored one. The category and priority fallbacks work as in creation. Status and
    /// CompletedDate are left unchanged.
    /// </summary>
    public async Task<OperationResult<ClinicTaskDto>> UpdateTaskAsync(
        Guid id,
        ClinicTaskCreateDto dto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var task = await _taskRepository.GetByIdAsync(id, cancellationToken);
            if (task is null)
            {
                var nfr = new OperationResult<ClinicTaskDto>();
                nfr.AddNotFoundError("ClinicTask");
                return nfr;
            }

            task.Title = dto.Title.Trim();
            task.Description = dto.Description?.Trim();
            task.Category = Enum.TryParse<TaskCategory>(dto.Category, out var cat) ? cat : TaskCategory.Other;
            task.Priority = Enum.TryParse<TaskPriorityLevel>(dto.Priority, out var pri) ? pri : TaskPriorityLevel.Medium;
            task.AssignedToEmployeeId = dto.AssignedToEmployeeId;
            task.DueDate = dto.DueDate;
            task.PatientId = dto.PatientId;
            task.RelatedEntityType = dto.RelatedEntityType;
            task.RelatedEntityId = dto.RelatedEntityId;
            task.Notes = dto.Notes?.Trim();
            // Stamps the modification time in UTC before saving.
            task.ModifiedAt = DateTime.UtcNow;

            await _taskRepository.UpdateAsync(task, cancellationToken);

            // The reload returns the saved task together with its related names.
            var loaded = await _taskRepository.Query()
                .Include(t => t.AssignedToEmployee)
                .Include(t => t.CreatedByUser)
                .Include(t => t.Patient)
                .FirstOrDefaultAsync(t => t.Id == id, cancellationToken);

            return OperationResult<ClinicTaskDto>.Success(MapToDto(loaded!));
        }
        catch (Exception ex)
        {
            return OperationResult<ClinicTaskDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// A status that does not parse leaves the status unchanged, yet the task is still saved with a
    /// new ModifiedAt and the call returns success.
    /// </summary>
    public async Task<OperationResult<ClinicTaskDto>> UpdateTaskStatusAsync(
        Guid id,
        string status,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var task = await _taskRepository.GetByIdAsync(id, cancellationToken);
            if (task is null)
            {
                var nfr = new OperationResult<ClinicTaskDto>();
                nfr.AddNotFoundError("ClinicTask");
                return nfr;
            }

            if (Enum.TryParse<ClinicTaskStatus>(status, out var newStatus))
            {
                task.Status = newStatus;
                // Only a move to Completed sets CompletedDate, using local time. Moving a task out
                // of Completed leaves its CompletedDate as it was.
                if (newStatus == ClinicTaskStatus.Completed)
                    task.CompletedDate = DateTime.Now;
            }

            task.ModifiedAt = DateTime.UtcNow;
            await _taskRepository.UpdateAsync(task, cancellationToken);

            var loaded = await _taskRepository.Query()
                .Include(t => t.AssignedToEmployee)
                .Include(t => t.CreatedByUser)
                .Include(t => t.Patient)
                .FirstOrDefaultAsync(t => t.Id == id, cancellationToken);

            return OperationResult<ClinicTaskDto>.Success(MapToDto(loaded!));
        }
        catch (Exception ex)
        {
            return OperationResult<ClinicTaskDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Deletes softly by marking the task Cancelled and keeping the row. The board, patient and
    /// overdue lists exclude it. GetTaskByIdAsync and an unfiltered GetTasksAsync still return it.
    /// Cancelling an already cancelled task succeeds again.
    /// </summary>
    public async Task<OperationResult> DeleteTaskAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var task = await _taskRepository.GetByIdAsync(id, cancellationToken);
            if (task is null)
            {
                var nfr = new OperationResult();
                nfr.AddNotFoundError("ClinicTask");
                return nfr;
            }

            task.Status = ClinicTaskStatus.Cancelled;
            task.ModifiedAt = DateTime.UtcNow;
            await _taskRepository.UpdateAsync(task, cancellationToken);

            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Returns the patient's tasks that are not Cancelled, newest first. Only the employee and
    /// creator navigations are included.
    /// </summary>
    public async Task<OperationResult<IEnumerable<ClinicTaskDto>>> GetPatientTasksAsync(
        Guid patientId,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var tasks = await _taskRepository.Query()
                .Include(t => t.AssignedToEmployee)
                .Include(t => t.CreatedByUser)
                .Where(t => t.PatientId == patientId && t.Status != ClinicTaskStatus.Cancelled)
                .OrderByDescending(t => t.CreatedAt)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<ClinicTaskDto>>.Success(tasks.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ClinicTaskDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Overdue means the due date is before the current local time and the task is neither
    /// Completed nor Cancelled. For example, a task due yesterday and still InProgress is included.
    /// Results run from the earliest due date.
    /// </summary>
    public async Task<OperationResult<IEnumerable<ClinicTaskDto>>> GetOverdueTasksAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var tasks = await _taskRepository.Query()
                .Include(t => t.AssignedToEmployee)
                .Include(t => t.Patient)
                .Where(t => t.DueDate < DateTime.Now && t.Status != ClinicTaskStatus.Completed && t.Status != ClinicTaskStatus.Cancelled)
                .OrderBy(t => t.DueDate)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<ClinicTaskDto>>.Success(tasks.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ClinicTaskDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Enum values become their names through ToString, matching the strings the create and filter
    /// methods parse. The null-conditional access gives a null name when a navigation is not loaded
    /// or absent. For example, an unassigned task maps AssignedToName to null.
    /// </summary>
    private static ClinicTaskDto MapToDto(ClinicTask t) => new()
    {
        Id = t.Id,
        Title = t.Title,
        Description = t.Description,
        Category = t.Category.ToString(),
        Priority = t.Priority.ToString(),
        Status = t.Status.ToString(),
        AssignedToEmployeeId = t.AssignedToEmployeeId,
        AssignedToName = t.AssignedToEmployee?.Name,
        CreatedByUserId = t.CreatedByUserId,
        CreatedByName = t.CreatedByUser?.DisplayName,
        DueDate = t.DueDate,
        CompletedDate = t.CompletedDate,
        PatientId = t.PatientId,
        PatientName = t.Patient?.Name,
        RelatedEntityType = t.RelatedEntityType,
        RelatedEntityId = t.RelatedEntityId,
        Notes = t.Notes,
        CreatedAt = t.CreatedAt
    };
}
