#nullable disable

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteCommunicationService : ICommunicationService
{
    private const string Service = "CommunicationService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteCommunicationService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }
    public Task<List<CommunicationTemplateDto>> GetTemplatesAsync(string type, string category, bool? isActive) =>
        _invoker.InvokeValueAsync<List<CommunicationTemplateDto>>(Service, "GetTemplatesAsync", new Dictionary<string, object?> { ["type"] = type, ["category"] = category, ["isActive"] = isActive });
    public Task<CommunicationTemplateDto> GetTemplateByIdAsync(Guid id) =>
        _invoker.InvokeValueAsync<CommunicationTemplateDto>(Service, "GetTemplateByIdAsync", new Dictionary<string, object?> { ["id"] = id });
    public Task<CommunicationTemplateDto> CreateTemplateAsync(CommunicationTemplateDto dto) =>
        _invoker.InvokeValueAsync<CommunicationTemplateDto>(Service, "CreateTemplateAsync", new Dictionary<string, object?> { ["dto"] = dto });
    public Task<CommunicationTemplateDto> UpdateTemplateAsync(CommunicationTemplateDto dto) =>
        _invoker.InvokeValueAsync<CommunicationTemplateDto>(Service, "UpdateTemplateAsync", new Dictionary<string, object?> { ["dto"] = dto });
    public Task<bool> DeleteTemplateAsync(Guid id) =>
        _invoker.InvokeValueAsync<bool>(Service, "DeleteTemplateAsync", new Dictionary<string, object?> { ["id"] = id });
    public Task<CommunicationTemplateDto?> GetDefaultTemplateAsync(string category, string type) =>
        _invoker.InvokeValueAsync<CommunicationTemplateDto?>(Service, "GetDefaultTemplateAsync", new Dictionary<string, object?> { ["category"] = category, ["type"] = type });
    public Task<CommunicationLogDto> SendMessageAsync(SendMessageDto dto, Guid? userId) =>
        _invoker.InvokeValueAsync<CommunicationLogDto>(Service, "SendMessageAsync", new Dictionary<string, object?> { ["dto"] = dto, ["userId"] = userId });
    public Task<CommunicationLogDto> SendFromTemplateAsync(Guid templateId, Guid patientId, Dictionary<string, string> placeholders, Guid? userId) =>
        _invoker.InvokeValueAsync<CommunicationLogDto>(Service, "SendFromTemplateAsync", new Dictionary<string, object?> { ["templateId"] = templateId, ["patientId"] = patientId, ["placeholders"] = placeholders, ["userId"] = userId });
    public Task<List<CommunicationLogDto>> SendBulkAsync(List<SendMessageDto> messages, Guid? userId) =>
        _invoker.InvokeValueAsync<List<CommunicationLogDto>>(Service, "SendBulkAsync", new Dictionary<string, object?> { ["messages"] = messages, ["userId"] = userId });
    public Task<List<CommunicationLogDto>> GetLogsAsync(Guid? patientId, string type, string status, DateTime? fromDate, DateTime? toDate) =>
        _invoker.InvokeValueAsync<List<CommunicationLogDto>>(Service, "GetLogsAsync", new Dictionary<string, object?> { ["patientId"] = patientId, ["type"] = type, ["status"] = status, ["fromDate"] = fromDate, ["toDate"] = toDate });
    public Task<CommunicationLogDto?> GetLogByIdAsync(Guid id) =>
        _invoker.InvokeValueAsync<CommunicationLogDto?>(Service, "GetLogByIdAsync", new Dictionary<string, object?> { ["id"] = id });
    public Task<List<ScheduledCommunicationDto>> GetScheduledAsync(string status) =>
        _invoker.InvokeValueAsync<List<ScheduledCommunicationDto>>(Service, "GetScheduledAsync", new Dictionary<string, object?> { ["status"] = status });
    public Task<ScheduledCommunicationDto> ScheduleMessageAsync(ScheduledCommunicationDto dto) =>
        _invoker.InvokeValueAsync<ScheduledCommunicationDto>(Service, "ScheduleMessageAsync", new Dictionary<string, object?> { ["dto"] = dto });
    public Task<bool> CancelScheduledAsync(Guid id) =>
        _invoker.InvokeValueAsync<bool>(Service, "CancelScheduledAsync", new Dictionary<string, object?> { ["id"] = id });
    public Task ProcessScheduledMessagesAsync() =>
        _invoker.InvokeVoidAsync(Service, "ProcessScheduledMessagesAsync", RemoteServiceInvoker.NoArguments);
    public Task<CommunicationStatisticsDto> GetStatisticsAsync(DateTime? fromDate, DateTime? toDate) =>
        _invoker.InvokeValueAsync<CommunicationStatisticsDto>(Service, "GetStatisticsAsync", new Dictionary<string, object?> { ["fromDate"] = fromDate, ["toDate"] = toDate });
    public Task ScheduleAppointmentReminderAsync(Guid bookingId, int hoursBeforeAppointment) =>
        _invoker.InvokeVoidAsync(Service, "ScheduleAppointmentReminderAsync", new Dictionary<string, object?> { ["bookingId"] = bookingId, ["hoursBeforeAppointment"] = hoursBeforeAppointment });
    public Task SchedulePaymentReminderAsync(Guid invoiceId) =>
        _invoker.InvokeVoidAsync(Service, "SchedulePaymentReminderAsync", new Dictionary<string, object?> { ["invoiceId"] = invoiceId });
}
