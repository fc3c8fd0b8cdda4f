using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteReferralService : IReferralService
{
    private const string Service = "ReferralService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteReferralService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<List<ReferralDto>> GetReferralsAsync(Guid? patientId, string direction, string status, DateTime? fromDate, DateTime? toDate)
    {
        return _invoker.InvokeValueAsync<List<ReferralDto>>(Service, "GetReferralsAsync", new Dictionary<string, object?> { ["patientId"] = patientId, ["direction"] = direction, ["status"] = status, ["fromDate"] = fromDate, ["toDate"] = toDate }, default);
    }
    public Task<ReferralDto?> GetReferralByIdAsync(Guid id)
    {
        return _invoker.InvokeValueAsync<ReferralDto?>(Service, "GetReferralByIdAsync", new Dictionary<string, object?> { ["id"] = id }, default);
    }
    public Task<ReferralDto> CreateReferralAsync(ReferralDto dto)
    {
        return _invoker.InvokeValueAsync<ReferralDto>(Service, "CreateReferralAsync", new Dictionary<string, object?> { ["dto"] = dto }, default);
    }
    public Task<ReferralDto> UpdateReferralAsync(ReferralDto dto)
    {
        return _invoker.InvokeValueAsync<ReferralDto>(Service, "UpdateReferralAsync", new Dictionary<string, object?> { ["dto"] = dto }, default);
    }
    public Task<bool> DeleteReferralAsync(Guid id)
    {
        return _invoker.InvokeValueAsync<bool>(Service, "DeleteReferralAsync", new Dictionary<string, object?> { ["id"] = id }, default);
    }
    public Task<ReferralDto?> UpdateReferralStatusAsync(Guid id, string status, string? feedback)
    {
        return _invoker.InvokeValueAsync<ReferralDto?>(Service, "UpdateReferralStatusAsync", new Dictionary<string, object?> { ["id"] = id, ["status"] = status, ["feedback"] = feedback }, default);
    }
    public Task<List<ReferralDto>> GetPatientReferralsAsync(Guid patientId)
    {
        return _invoker.InvokeValueAsync<List<ReferralDto>>(Service, "GetPatientReferralsAsync", new Dictionary<string, object?> { ["patientId"] = patientId }, default);
    }
    public Task<ReferralStatisticsDto> GetStatisticsAsync(DateTime? fromDate, DateTime? toDate)
    {
        return _invoker.InvokeValueAsync<ReferralStatisticsDto>(Service, "GetStatisticsAsync", new Dictionary<string, object?> { ["fromDate"] = fromDate, ["toDate"] = toDate }, default);
    }
    public Task<string> GenerateReferralNumberAsync()
    {
        return _invoker.InvokeValueAsync<string>(Service, "GenerateReferralNumberAsync", RemoteServiceInvoker.NoArguments, default);
    }
    public Task<List<string>> GetSpecialtiesAsync()
    {
        return _invoker.InvokeValueAsync<List<string>>(Service, "GetSpecialtiesAsync", RemoteServiceInvoker.NoArguments, default);
    }
}
