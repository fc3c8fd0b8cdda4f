/*
 * Declares the FrontDesk clinic-task contract. It covers filtered listing, a task board, and
 * create, read, update and delete by id. It also has a status-only update and listings of one
 * patient's tasks and of overdue tasks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;


namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.FrontDesk)]
public interface ITaskService
{
    /// <summary>
    /// The three filters are independent and each defaults to null.
    /// </summary>
    Task<OperationResult<IEnumerable<ClinicTaskDto>>> GetTasksAsync(string? status = null, Guid? assignedTo = null, string? category = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// The board takes only the optional assignee filter.
    /// </summary>
    Task<OperationResult<TaskBoardDto>> GetTaskBoardAsync(Guid? assignedTo = null, CancellationToken cancellationToken = default);
    Task<OperationResult<ClinicTaskDto>> GetTaskByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<ClinicTaskDto>> CreateTaskAsync(ClinicTaskCreateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Update reuses ClinicTaskCreateDto with an explicit id.
    /// </summary>
    Task<OperationResult<ClinicTaskDto>> UpdateTaskAsync(Guid id, ClinicTaskCreateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Status is passed as a plain string, the same form GetTasksAsync filters on.
    /// </summary>
    Task<OperationResult<ClinicTaskDto>> UpdateTaskStatusAsync(Guid id, string status, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteTaskAsync(Guid id, CancellationToken cancellationToken = default);

    Task<OperationResult<IEnumerable<ClinicTaskDto>>> GetPatientTasksAsync(Guid patientId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Overdue tasks take no parameter besides the cancellation token.
    /// </summary>
    Task<OperationResult<IEnumerable<ClinicTaskDto>>> GetOverdueTasksAsync(CancellationToken cancellationToken = default);
}
