using System.CodeDom.Compiler;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Offloading;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class OffloadedEmployeeService : IEmployeeService
{
    private readonly Func<IEmployeeService> _resolve;
    private readonly LocalServiceCallGate _gate;
    private IEmployeeService? _inner;

    public OffloadedEmployeeService(Func<IEmployeeService> resolve, LocalServiceCallGate gate)
    {
        _resolve = resolve;
        _gate = gate;
    }

    private IEmployeeService Inner => _inner ??= _resolve();

    public Task<global::ValmeRex.Services.OperationResult<global::System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.EmployeeDto>>> GetAllEmployeesAsync(global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.GetAllEmployeesAsync(cancellationToken), cancellationToken);
    }

    public Task<global::ValmeRex.Services.OperationResult<global::System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.EmployeeDto>>> GetActiveEmployeesAsync(global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.GetActiveEmployeesAsync(cancellationToken), cancellationToken);
    }

    public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.EmployeeDto>> GetEmployeeByIdAsync(global::System.Guid id, global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.GetEmployeeByIdAsync(id, cancellationToken), cancellationToken);
    }

    public Task<global::ValmeRex.Services.OperationResult<global::System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.EmployeeDto>>> SearchEmployeesAsync(string searchTerm, global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.SearchEmployeesAsync(searchTerm, cancellationToken), cancellationToken);
    }

    public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.EmployeeDto>> CreateEmployeeAsync(global::ValmeRex.Services.DTOs.EmployeeCreateUpdateDto dto, global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.CreateEmployeeAsync(dto, cancellationToken), cancellationToken);
    }

    public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.EmployeeDto>> UpdateEmployeeAsync(global::ValmeRex.Services.DTOs.EmployeeCreateUpdateDto dto, global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.UpdateEmployeeAsync(dto, cancellationToken), cancellationToken);
    }

    public Task<global::ValmeRex.Services.OperationResult> DeleteEmployeeAsync(global::System.Guid id, global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.DeleteEmployeeAsync(id, cancellationToken), cancellationToken);
    }

    public Task<global::System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.JobDto>> GetJobsAsync(global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.GetJobsAsync(cancellationToken), cancellationToken);
    }

    public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.JobDto>> CreateJobAsync(global::ValmeRex.Services.DTOs.JobCreateUpdateDto dto, global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.CreateJobAsync(dto, cancellationToken), cancellationToken);
    }

    public Task<global::ValmeRex.Services.OperationResult> DeleteJobAsync(global::System.Guid id, global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.DeleteJobAsync(id, cancellationToken), cancellationToken);
    }
}

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class OffloadedPatientConditionService : IPatientConditionService
{
    private readonly Func<IPatientConditionService> _resolve;
    private readonly LocalServiceCallGate _gate;
    private IPatientConditionService? _inner;

    public OffloadedPatientConditionService(Func<IPatientConditionService> resolve, LocalServiceCallGate gate)
    {
        _resolve = resolve;
        _gate = gate;
    }

    private IPatientConditionService Inner => _inner ??= _resolve();

    public Task<global::ValmeRex.Services.OperationResult<global::System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.PatientConditionDto>>> GetPatientConditionsAsync(global::System.Guid patientId, global::System.Threading.CancellationToken ct)
    {
        return _gate.RunAsync(() => Inner.GetPatientConditionsAsync(patientId, ct), ct);
    }

    public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.PatientConditionDto>> GetConditionByIdAsync(global::System.Guid id, global::System.Threading.CancellationToken ct)
    {
        return _gate.RunAsync(() => Inner.GetConditionByIdAsync(id, ct), ct);
    }

    public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.PatientConditionDto>> CreateConditionAsync(global::ValmeRex.Services.DTOs.PatientConditionDto dto, global::System.Threading.CancellationToken ct)
    {
        return _gate.RunAsync(() => Inner.CreateConditionAsync(dto, ct), ct);
    }

    public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.PatientConditionDto>> UpdateConditionAsync(global::System.Guid id, global::ValmeRex.Services.DTOs.PatientConditionDto dto, global::System.Threading.CancellationToken ct)
    {
        return _gate.RunAsync(() => Inner.UpdateConditionAsync(id, dto, ct), ct);
    }

    public Task<global::ValmeRex.Services.OperationResult> DeleteConditionAsync(global::System.Guid id, global::System.Threading.CancellationToken ct)
    {
        return _gate.RunAsync(() => Inner.DeleteConditionAsync(id, ct), ct);
    }
}

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class OffloadedChatService : IChatService
{
    private readonly Func<IChatService> _resolve;
    private readonly LocalServiceCallGate _gate;
    private IChatService? _inner;

    public OffloadedChatService(Func<IChatService> resolve, LocalServiceCallGate gate)
    {
        _resolve = resolve;
        _gate = gate;
    }

    private IChatService Inner => _inner ??= _resolve();

    public Task<global::ValmeRex.Services.OperationResult<global::System.Collections.Generic.List<global::ValmeRex.Services.DTOs.ChatConversationDto>>> GetConversationsAsync(global::System.Guid? userId, global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.GetConversationsAsync(userId, cancellationToken), cancellationToken);
    }

    public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.ChatConversationDetailDto>> GetConversationAsync(global::System.Guid conversationId, global::System.Guid? userId, global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.GetConversationAsync(conversationId, userId, cancellationToken), cancellationToken);
    }

    public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.ChatMessagePageDto>> GetOlderMessagesAsync(global::System.Guid conversationId, global::System.DateTime before, global::System.Guid? userId, global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.GetOlderMessagesAsync(conversationId, before, userId, cancellationToken), cancellationToken);
    }

    public Task<global::ValmeRex.Services.OperationResult<global::System.Collections.Generic.List<global::ValmeRex.Services.DTOs.ChatUserDto>>> GetColleaguesAsync(global::System.Guid? userId, global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.GetColleaguesAsync(userId, cancellationToken), cancellationToken);
    }

    public Task<global::ValmeRex.Services.OperationResult<global::System.Guid>> StartDirectConversationAsync(global::System.Guid otherUserId, global::System.Guid? userId, global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.StartDirectConversationAsync(otherUserId, userId, cancellationToken), cancellationToken);
    }

    public Task<global::ValmeRex.Services.OperationResult<global::System.Guid>> CreateGroupAsync(string title, global::System.Collections.Generic.List<global::System.Guid> memberUserIds, global::System.Guid? userId, global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.CreateGroupAsync(title, memberUserIds, userId, cancellationToken), cancellationToken);
    }

    public Task<global::ValmeRex.Services.OperationResult> AddGroupMembersAsync(global::System.Guid conversationId, global::System.Collections.Generic.List<global::System.Guid> memberUserIds, global::System.Guid? userId, global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.AddGroupMembersAsync(conversationId, memberUserIds, userId, cancellationToken), cancellationToken);
    }

    public Task<global::ValmeRex.Services.OperationResult> LeaveGroupAsync(global::System.Guid conversationId, global::System.Guid? userId, global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.LeaveGroupAsync(conversationId, userId, cancellationToken), cancellationToken);
    }

    public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.ChatMessageDto>> SendMessageAsync(global::System.Guid conversationId, string text, global::System.Guid? userId, global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.SendMessageAsync(conversationId, text, userId, cancellationToken), cancellationToken);
    }

    public Task<global::ValmeRex.Services.OperationResult> MarkReadAsync(global::System.Guid conversationId, global::System.Guid? userId, global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.MarkReadAsync(conversationId, userId, cancellationToken), cancellationToken);
    }

    public Task<global::ValmeRex.Services.OperationResult<int>> GetUnreadCountAsync(global::System.Guid? userId, global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.GetUnreadCountAsync(userId, cancellationToken), cancellationToken);
    }
}

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class OffloadedPrescriptionTemplateService : IPrescriptionTemplateService
{
    private readonly Func<IPrescriptionTemplateService> _resolve;
    private readonly LocalServiceCallGate _gate;
    private IPrescriptionTemplateService? _inner;

    public OffloadedPrescriptionTemplateService(Func<IPrescriptionTemplateService> resolve, LocalServiceCallGate gate)
    {
        _resolve = resolve;
        _gate = gate;
    }

    private IPrescriptionTemplateService Inner => _inner ??= _resolve();

    public Task<global::ValmeRex.Services.OperationResult<global::System.Collections.Generic.List<global::ValmeRex.Services.DTOs.PrescriptionTemplateDto>>> GetTemplatesAsync(global::System.Guid? userId, global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.GetTemplatesAsync(userId, cancellationToken), cancellationToken);
    }

    public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.PrescriptionTemplateDto>> SaveTemplateAsync(global::ValmeRex.Services.DTOs.PrescriptionTemplateDto dto, global::System.Guid? userId, bool canManageShared, global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.SaveTemplateAsync(dto, userId, canManageShared, cancellationToken), cancellationToken);
    }

    public Task<global::ValmeRex.Services.OperationResult> DeleteTemplateAsync(global::System.Guid id, global::System.Guid? userId, bool canManageShared, global::System.Threading.CancellationToken cancellationToken)
    {
        return _gate.RunAsync(() => Inner.DeleteTemplateAsync(id, userId, canManageShared, cancellationToken), cancellationToken);
    }
}
