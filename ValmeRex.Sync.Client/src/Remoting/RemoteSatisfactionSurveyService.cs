using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteSatisfactionSurveyService : ISatisfactionSurveyService
{
    private const string Service = "SatisfactionSurveyService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteSatisfactionSurveyService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<SatisfactionSurveyDto>>> GetSurveysByPatientAsync(Guid patientId, CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<SatisfactionSurveyDto>>(Service, "GetSurveysByPatientAsync", new Dictionary<string, object?> { ["patientId"] = patientId }, ct);
    }
    public Task<OperationResult<IEnumerable<SatisfactionSurveyDto>>> GetRecentSurveysAsync(int count, CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<SatisfactionSurveyDto>>(Service, "GetRecentSurveysAsync", new Dictionary<string, object?> { ["count"] = count }, ct);
    }
    public Task<OperationResult<SatisfactionSurveyDto>> CreateSurveyAsync(SatisfactionSurveyCreateDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<SatisfactionSurveyDto>(Service, "CreateSurveyAsync", new Dictionary<string, object?> { ["dto"] = dto }, ct);
    }
    public Task<OperationResult> DeleteSurveyAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteSurveyAsync", new Dictionary<string, object?> { ["id"] = id }, ct);
    }
    public Task<OperationResult<SatisfactionStatisticsDto>> GetStatisticsAsync(DateTime? from, DateTime? to, CancellationToken ct)
    {
        return _invoker.InvokeAsync<SatisfactionStatisticsDto>(Service, "GetStatisticsAsync", new Dictionary<string, object?> { ["from"] = from, ["to"] = to }, ct);
    }
}
