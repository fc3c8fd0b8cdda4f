/*
 * Declares the administration contract for employee records and the jobs employees hold. Employees
 * can be listed in full or only the active ones, fetched, searched by a text term, created,
 * updated and deleted. Jobs can be listed, created and deleted.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Marked for remote access at the Administration level.
/// </summary>
[RemoteService(RemoteAccess.Administration)]
public interface IEmployeeService
{
    Task<OperationResult<IEnumerable<EmployeeDto>>> GetAllEmployeesAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<EmployeeDto>>> GetActiveEmployeesAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<EmployeeDto>> GetEmployeeByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<EmployeeDto>>> SearchEmployeesAsync(string searchTerm, CancellationToken cancellationToken = default);
    Task<OperationResult<EmployeeDto>> CreateEmployeeAsync(EmployeeCreateUpdateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Update takes the same create/update DTO as create and no separate id.
    /// </summary>
    Task<OperationResult<EmployeeDto>> UpdateEmployeeAsync(EmployeeCreateUpdateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteEmployeeAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// This is the only method here whose result is not wrapped in OperationResult; the job list
    /// comes back directly.
    /// </summary>
    Task<IEnumerable<JobDto>> GetJobsAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<JobDto>> CreateJobAsync(JobCreateUpdateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteJobAsync(System.Guid id, CancellationToken cancellationToken = default);
}
