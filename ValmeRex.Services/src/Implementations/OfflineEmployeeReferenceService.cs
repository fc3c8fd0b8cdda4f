/*
 * Builds an EmployeeService directly from the database context and tenant accessor, and forwards
 * the four employee reads and the job list to it unchanged. Each employee or job write returns a
 * completed failed task with one shared message, so none of them uses the context.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Tenancy;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Read-only employee directory for offline clinics. Employees and jobs are
/// server-maintained; reads are delegated and every write is rejected.
/// </summary>
public sealed class OfflineEmployeeReferenceService : IEmployeeService
{
    private const string ReadOnlyError =
        "Employees and jobs are server-authoritative and can only be edited online.";

    /// <summary>
    /// It is constructed here rather than injected, so it works on the same ServerDbContext and
    /// tenant accessor given to this class, and any tenant scoping it applies carries over to the
    /// reads.
    /// </summary>
    private readonly EmployeeService _reader;

    public OfflineEmployeeReferenceService(ServerDbContext context, ITenantAccessor tenantAccessor)
    {
        _reader = new EmployeeService(context, tenantAccessor);
    }

    public Task<OperationResult<IEnumerable<EmployeeDto>>> GetAllEmployeesAsync(
        CancellationToken cancellationToken = default) => _reader.GetAllEmployeesAsync(cancellationToken);

    public Task<OperationResult<IEnumerable<EmployeeDto>>> GetActiveEmployeesAsync(
        CancellationToken cancellationToken = default) => _reader.GetActiveEmployeesAsync(cancellationToken);

    public Task<OperationResult<EmployeeDto>> GetEmployeeByIdAsync(
        Guid id,
        CancellationToken cancellationToken = default) => _reader.GetEmployeeByIdAsync(id, cancellationToken);

    public Task<OperationResult<IEnumerable<EmployeeDto>>> SearchEmployeesAsync(
        string searchTerm,
        CancellationToken cancellationToken = default) => _reader.SearchEmployeesAsync(searchTerm, cancellationToken);

    /// <summary>
    /// Unlike the other reads, this returns a bare job list with no OperationResult wrapper, so its
    /// signature has no Failure path and it passes along exactly what EmployeeService yields.
    /// </summary>
    public Task<IEnumerable<JobDto>> GetJobsAsync(CancellationToken cancellationToken = default)
        => _reader.GetJobsAsync(cancellationToken);

    public Task<OperationResult<EmployeeDto>> CreateEmployeeAsync(
        EmployeeCreateUpdateDto dto,
        CancellationToken cancellationToken = default)
        => Task.FromResult(OperationResult<EmployeeDto>.Failure(ReadOnlyError));

    public Task<OperationResult<EmployeeDto>> UpdateEmployeeAsync(
        EmployeeCreateUpdateDto dto,
        CancellationToken cancellationToken = default)
        => Task.FromResult(OperationResult<EmployeeDto>.Failure(ReadOnlyError));

    public Task<OperationResult> DeleteEmployeeAsync(Guid id, CancellationToken cancellationToken = default)
        => Task.FromResult(OperationResult.Failure(ReadOnlyError));

    /// <summary>
    /// Job writes use the same employee message. Only create and delete exist for jobs here, and
    /// both are rejected the same way.
    /// </summary>
    public Task<OperationResult<JobDto>> CreateJobAsync(JobCreateUpdateDto dto, CancellationToken cancellationToken = default)
        => Task.FromResult(OperationResult<JobDto>.Failure(ReadOnlyError));

    public Task<OperationResult> DeleteJobAsync(Guid id, CancellationToken cancellationToken = default)
        => Task.FromResult(OperationResult.Failure(ReadOnlyError));
}
