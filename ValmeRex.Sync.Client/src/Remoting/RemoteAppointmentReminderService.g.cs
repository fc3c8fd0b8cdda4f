using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Proxy interno — <see cref="IAppointmentReminderService"/> que executa pelo túnel SignalR.
/// Gerado por <c>ValmeRex.Sync.Client.Generators</c> a partir de <see cref="IAppointmentReminderService"/>.
/// Não deve ser usado diretamente por consumidores.
/// </summary>
[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteAppointmentReminderService : IAppointmentReminderService
{
    private const string Service = "AppointmentReminderService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteAppointmentReminderService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.AppointmentReminderSettingsDto>> GetSettingsAsync(System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.AppointmentReminderSettingsDto>(Service, "GetSettingsAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    }

    public Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.AppointmentReminderSettingsDto>> UpdateSettingsAsync(ValmeRex.Services.DTOs.AppointmentReminderSettingsDto dto, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.AppointmentReminderSettingsDto>(Service, "UpdateSettingsAsync", new Dictionary<string, object> { ["dto"] = dto }, cancellationToken);
    }

    public Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.ReminderResultDto>> SendRemindersAsync(System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.ReminderResultDto>(Service, "SendRemindersAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    }

    public Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.AppointmentReminderDto>>> GetRemindersAsync(System.Nullable<System.DateTime> from, System.Nullable<System.DateTime> to, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.AppointmentReminderDto>>(Service, "GetRemindersAsync", new Dictionary<string, object> { ["from"] = from, ["to"] = to }, cancellationToken);
    }

    public Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.ReminderTemplateDto>>> GetTemplatesAsync(System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.ReminderTemplateDto>>(Service, "GetTemplatesAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    }

    public Task<ValmeRex.Services.OperationResult> CancelReminderAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync(Service, "CancelReminderAsync", new Dictionary<string, object> { ["id"] = id }, cancellationToken);
    }

    public Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.ReminderTemplateDto>> CreateOrUpdateTemplateAsync(ValmeRex.Services.DTOs.ReminderTemplateCreateUpdateDto dto, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.ReminderTemplateDto>(Service, "CreateOrUpdateTemplateAsync", new Dictionary<string, object> { ["dto"] = dto }, cancellationToken);
    }

    public Task<ValmeRex.Services.OperationResult> DeleteTemplateAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync(Service, "DeleteTemplateAsync", new Dictionary<string, object> { ["id"] = id }, cancellationToken);
    }

    public Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.AppointmentReminderDto>>> GetByBookingAsync(System.Guid bookingId, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.AppointmentReminderDto>>(Service, "GetByBookingAsync", new Dictionary<string, object> { ["bookingId"] = bookingId }, cancellationToken);
    }

    public Task<ValmeRex.Services.OperationResult> ScheduleRemindersForBookingAsync(System.Guid bookingId, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync(Service, "ScheduleRemindersForBookingAsync", new Dictionary<string, object> { ["bookingId"] = bookingId }, cancellationToken);
    }

}
