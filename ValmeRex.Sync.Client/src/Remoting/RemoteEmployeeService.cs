using ValmeRex.Services.DTOs;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Generated remote proxy for IEmployeeService.
/// </summary>
[System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteEmployeeService : IEmployeeService
{
    private const string Service = "EmployeeService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteEmployeeService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<System.Collections.Generic.IEnumerable<EmployeeDto>>> GetAllEmployeesAsync(System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<EmployeeDto>>(
            Service, "GetAllEmployeesAsync",
            RemoteServiceInvoker.NoArguments,
            cancellationToken);

    public Task<OperationResult<System.Collections.Generic.IEnumerable<EmployeeDto>>> GetActiveEmployeesAsync(System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<EmployeeDto>>(
            Service, "GetActiveEmployeesAsync",
            RemoteServiceInvoker.NoArguments,
            cancellationToken);

    public Task<OperationResult<EmployeeDto>> GetEmployeeByIdAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<EmployeeDto>(
            Service, "GetEmployeeByIdAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["id"] = id },
            cancellationToken);

    public Task<OperationResult<System.Collections.Generic.IEnumerable<EmployeeDto>>> SearchEmployeesAsync(string searchTerm, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<EmployeeDto>>(
            Service, "SearchEmployeesAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["searchTerm"] = searchTerm },
            cancellationToken);

    public Task<OperationResult<EmployeeDto>> CreateEmployeeAsync(EmployeeCreateUpdateDto dto, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<EmployeeDto>(
            Service, "CreateEmployeeAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto },
            cancellationToken);

    public Task<OperationResult<EmployeeDto>> UpdateEmployeeAsync(EmployeeCreateUpdateDto dto, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<EmployeeDto>(
            Service, "UpdateEmployeeAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto },
            cancellationToken);

    public Task<OperationResult> DeleteEmployeeAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync(
            Service, "DeleteEmployeeAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["id"] = id },
            cancellationToken);

    public Task<System.Collections.Generic.IEnumerable<JobDto>> GetJobsAsync(System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeValueAsync<System.Collections.Generic.IEnumerable<JobDto>>(
            Service, "GetJobsAsync",
            RemoteServiceInvoker.NoArguments,
            cancellationToken);

    public Task<OperationResult<JobDto>> CreateJobAsync(JobCreateUpdateDto dto, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<JobDto>(
            Service, "CreateJobAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto },
            cancellationToken);

    public Task<OperationResult> DeleteJobAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync(
            Service, "DeleteJobAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["id"] = id },
            cancellationToken);
}
