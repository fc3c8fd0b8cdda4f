using System.CodeDom.Compiler;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteQueueService : ValmeRex.Services.Interfaces.IQueueService
{
    private const string Service = "QueueService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteQueueService(RemoteServiceInvoker invoker) => _invoker = invoker;

    public System.Threading.Tasks.Task<ValmeRex.Services.DTOs.QueueEntryDto> CheckInAsync(ValmeRex.Services.DTOs.QueueCheckInDto dto)
    {
        return _invoker.InvokeValueAsync<ValmeRex.Services.DTOs.QueueEntryDto>(Service, "CheckInAsync", new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto });
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.DTOs.QueueEntryDto> CallPatientAsync(ValmeRex.Services.DTOs.QueueCallDto dto)
    {
        return _invoker.InvokeValueAsync<ValmeRex.Services.DTOs.QueueEntryDto>(Service, "CallPatientAsync", new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto });
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.DTOs.QueueEntryDto> StartConsultationAsync(System.Guid queueEntryId)
    {
        return _invoker.InvokeValueAsync<ValmeRex.Services.DTOs.QueueEntryDto>(Service, "StartConsultationAsync", new System.Collections.Generic.Dictionary<string, object> { ["queueEntryId"] = queueEntryId });
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.DTOs.QueueEntryDto> CompleteConsultationAsync(System.Guid queueEntryId)
    {
        return _invoker.InvokeValueAsync<ValmeRex.Services.DTOs.QueueEntryDto>(Service, "CompleteConsultationAsync", new System.Collections.Generic.Dictionary<string, object> { ["queueEntryId"] = queueEntryId });
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.DTOs.QueueEntryDto> MarkNoShowAsync(System.Guid queueEntryId)
    {
        return _invoker.InvokeValueAsync<ValmeRex.Services.DTOs.QueueEntryDto>(Service, "MarkNoShowAsync", new System.Collections.Generic.Dictionary<string, object> { ["queueEntryId"] = queueEntryId });
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.DTOs.QueueEntryDto> CancelQueueEntryAsync(System.Guid queueEntryId)
    {
        return _invoker.InvokeValueAsync<ValmeRex.Services.DTOs.QueueEntryDto>(Service, "CancelQueueEntryAsync", new System.Collections.Generic.Dictionary<string, object> { ["queueEntryId"] = queueEntryId });
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.DTOs.QueueEntryDto> UpdatePriorityAsync(System.Guid queueEntryId, string priority)
    {
        return _invoker.InvokeValueAsync<ValmeRex.Services.DTOs.QueueEntryDto>(Service, "UpdatePriorityAsync", new System.Collections.Generic.Dictionary<string, object> { ["queueEntryId"] = queueEntryId, ["priority"] = priority });
    }

    public System.Threading.Tasks.Task<System.Collections.Generic.List<ValmeRex.Services.DTOs.QueueAwaitingCheckInDto>> GetBookingsAwaitingCheckInAsync()
    {
        return _invoker.InvokeValueAsync<System.Collections.Generic.List<ValmeRex.Services.DTOs.QueueAwaitingCheckInDto>>(Service, "GetBookingsAwaitingCheckInAsync", RemoteServiceInvoker.NoArguments);
    }

    public System.Threading.Tasks.Task<System.Collections.Generic.List<ValmeRex.Services.DTOs.QueueEntryDto>> GetTodayQueueAsync()
    {
        return _invoker.InvokeValueAsync<System.Collections.Generic.List<ValmeRex.Services.DTOs.QueueEntryDto>>(Service, "GetTodayQueueAsync", RemoteServiceInvoker.NoArguments);
    }

    public System.Threading.Tasks.Task<System.Collections.Generic.List<ValmeRex.Services.DTOs.QueueEntryDto>> GetWaitingPatientsAsync()
    {
        return _invoker.InvokeValueAsync<System.Collections.Generic.List<ValmeRex.Services.DTOs.QueueEntryDto>>(Service, "GetWaitingPatientsAsync", RemoteServiceInvoker.NoArguments);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.DTOs.QueueEntryDto> GetQueueEntryAsync(System.Guid id)
    {
        return _invoker.InvokeValueAsync<ValmeRex.Services.DTOs.QueueEntryDto>(Service, "GetQueueEntryAsync", new System.Collections.Generic.Dictionary<string, object> { ["id"] = id });
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.DTOs.QueueEntryDto> GetPatientQueueStatusAsync(System.Guid patientId)
    {
        return _invoker.InvokeValueAsync<ValmeRex.Services.DTOs.QueueEntryDto>(Service, "GetPatientQueueStatusAsync", new System.Collections.Generic.Dictionary<string, object> { ["patientId"] = patientId });
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.DTOs.QueueDisplayDto> GetQueueDisplayAsync()
    {
        return _invoker.InvokeValueAsync<ValmeRex.Services.DTOs.QueueDisplayDto>(Service, "GetQueueDisplayAsync", RemoteServiceInvoker.NoArguments);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.DTOs.QueueStatsDto> GetQueueStatsAsync(System.DateTime? date)
    {
        return _invoker.InvokeValueAsync<ValmeRex.Services.DTOs.QueueStatsDto>(Service, "GetQueueStatsAsync", new System.Collections.Generic.Dictionary<string, object?> { ["date"] = date });
    }

    public System.Threading.Tasks.Task<int> GetNextQueueNumberAsync()
    {
        return _invoker.InvokeValueAsync<int>(Service, "GetNextQueueNumberAsync", RemoteServiceInvoker.NoArguments);
    }
}
