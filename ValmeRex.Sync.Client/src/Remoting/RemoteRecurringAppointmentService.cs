using System.CodeDom.Compiler;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteRecurringAppointmentService : ValmeRex.Services.Interfaces.IRecurringAppointmentService
{
    private const string Service = "RecurringAppointmentService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteRecurringAppointmentService(RemoteServiceInvoker invoker) => _invoker = invoker;

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.RecurringAppointmentDto>>> GetByPatientAsync(System.Guid patientId, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.RecurringAppointmentDto>>(Service, "GetByPatientAsync", new System.Collections.Generic.Dictionary<string, object> { ["patientId"] = patientId }, cancellationToken);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.RecurringAppointmentDto>>> GetActiveAsync(System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.RecurringAppointmentDto>>(Service, "GetActiveAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.RecurringAppointmentDto>> GetByIdAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.RecurringAppointmentDto>(Service, "GetByIdAsync", new System.Collections.Generic.Dictionary<string, object> { ["id"] = id }, cancellationToken);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.RecurringAppointmentDto>> CreateAsync(ValmeRex.Services.DTOs.RecurringAppointmentCreateDto dto, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.RecurringAppointmentDto>(Service, "CreateAsync", new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto }, cancellationToken);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.RecurringAppointmentDto>> UpdateAsync(System.Guid id, ValmeRex.Services.DTOs.RecurringAppointmentCreateDto dto, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.RecurringAppointmentDto>(Service, "UpdateAsync", new System.Collections.Generic.Dictionary<string, object> { ["id"] = id, ["dto"] = dto }, cancellationToken);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.RecurringAppointmentDto>> PauseAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.RecurringAppointmentDto>(Service, "PauseAsync", new System.Collections.Generic.Dictionary<string, object> { ["id"] = id }, cancellationToken);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.RecurringAppointmentDto>> ResumeAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.RecurringAppointmentDto>(Service, "ResumeAsync", new System.Collections.Generic.Dictionary<string, object> { ["id"] = id }, cancellationToken);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult> CancelAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync(Service, "CancelAsync", new System.Collections.Generic.Dictionary<string, object> { ["id"] = id }, cancellationToken);
    }
}
