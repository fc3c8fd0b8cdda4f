/*
 * Routes employee and job operations between two services. The five reads, including term search
 * and the job list, forward to the offline reference service. All five writes call the remote
 * service and pass its running task to the shared write sync. Jobs live in this same class as
 * employees, so job reads and job writes follow the same split as employee reads and writes.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Implementations;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Employees and jobs are server-authoritative: reads come from the local cache, writes go to the
/// server and are then synced back.
/// </summary>
internal sealed class HybridEmployeeService : IEmployeeService
{
    private readonly OfflineEmployeeReferenceService _local;
    private readonly RemoteEmployeeService _remote;
    private readonly RemoteWriteSync _writeSync;

    public HybridEmployeeService(OfflineEmployeeReferenceService local, RemoteEmployeeService remote, RemoteWriteSync writeSync)
    {
        _local = local;
        _remote = remote;
        _writeSync = writeSync;
    }

    public Task<OperationResult<IEnumerable<EmployeeDto>>> GetAllEmployeesAsync(CancellationToken cancellationToken = default)
        => _local.GetAllEmployeesAsync(cancellationToken);

    public Task<OperationResult<IEnumerable<EmployeeDto>>> GetActiveEmployeesAsync(CancellationToken cancellationToken = default)
        => _local.GetActiveEmployeesAsync(cancellationToken);

    public Task<OperationResult<EmployeeDto>> GetEmployeeByIdAsync(Guid id, CancellationToken cancellationToken = default)
        => _local.GetEmployeeByIdAsync(id, cancellationToken);

    public Task<OperationResult<IEnumerable<EmployeeDto>>> SearchEmployeesAsync(string searchTerm, CancellationToken cancellationToken = default)
        => _local.SearchEmployeesAsync(searchTerm, cancellationToken);

    /// <summary>
    /// Unlike the other reads, this returns the job sequence bare rather than wrapped in an
    /// OperationResult, exactly as the local service gives it.
    /// </summary>
    public Task<IEnumerable<JobDto>> GetJobsAsync(CancellationToken cancellationToken = default)
        => _local.GetJobsAsync(cancellationToken);

    /// <summary>
    /// As with every write here, the remote call begins before WriteAsync runs, because its task is
    /// built as the argument. The cancellation token is passed to both calls.
    /// </summary>
    public Task<OperationResult<EmployeeDto>> CreateEmployeeAsync(EmployeeCreateUpdateDto dto, CancellationToken cancellationToken = default)
        => _writeSync.WriteAsync(_remote.CreateEmployeeAsync(dto, cancellationToken), cancellationToken);

    public Task<OperationResult<EmployeeDto>> UpdateEmployeeAsync(EmployeeCreateUpdateDto dto, CancellationToken cancellationToken = default)
        => _writeSync.WriteAsync(_remote.UpdateEmployeeAsync(dto, cancellationToken), cancellationToken);

    public Task<OperationResult> DeleteEmployeeAsync(Guid id, CancellationToken cancellationToken = default)
        => _writeSync.WriteAsync(_remote.DeleteEmployeeAsync(id, cancellationToken), cancellationToken);

    /// <summary>
    /// Jobs can be created and deleted through this class, but there is no method to update them.
    /// </summary>
    public Task<OperationResult<JobDto>> CreateJobAsync(JobCreateUpdateDto dto, CancellationToken cancellationToken = default)
        => _writeSync.WriteAsync(_remote.CreateJobAsync(dto, cancellationToken), cancellationToken);

    public Task<OperationResult> DeleteJobAsync(Guid id, CancellationToken cancellationToken = default)
        => _writeSync.WriteAsync(_remote.DeleteJobAsync(id, cancellationToken), cancellationToken);
}
