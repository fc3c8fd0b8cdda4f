using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteResearchService : IResearchService
{
    private const string Service = "ResearchService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteResearchService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<ResearchStudyDto>>> GetStudiesAsync(CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<ResearchStudyDto>>(Service, "GetStudiesAsync", RemoteServiceInvoker.NoArguments, ct);
    }
    public Task<OperationResult<ResearchStudyDto>> GetStudyByIdAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync<ResearchStudyDto>(Service, "GetStudyByIdAsync", new Dictionary<string, object?> { ["id"] = id }, ct);
    }
    public Task<OperationResult<ResearchStudyDto>> CreateStudyAsync(ResearchStudyDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<ResearchStudyDto>(Service, "CreateStudyAsync", new Dictionary<string, object?> { ["dto"] = dto }, ct);
    }
    public Task<OperationResult<ResearchStudyDto>> UpdateStudyAsync(Guid id, ResearchStudyDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<ResearchStudyDto>(Service, "UpdateStudyAsync", new Dictionary<string, object?> { ["id"] = id, ["dto"] = dto }, ct);
    }
    public Task<OperationResult> DeleteStudyAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteStudyAsync", new Dictionary<string, object?> { ["id"] = id }, ct);
    }
    public Task<OperationResult<IEnumerable<ResearchSubjectDto>>> GetStudySubjectsAsync(Guid studyId, CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<ResearchSubjectDto>>(Service, "GetStudySubjectsAsync", new Dictionary<string, object?> { ["studyId"] = studyId }, ct);
    }
    public Task<OperationResult<ResearchSubjectDto>> EnrollSubjectAsync(ResearchSubjectDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<ResearchSubjectDto>(Service, "EnrollSubjectAsync", new Dictionary<string, object?> { ["dto"] = dto }, ct);
    }
    public Task<OperationResult<ResearchSubjectDto>> UpdateSubjectStatusAsync(Guid id, ResearchSubjectStatus status, CancellationToken ct)
    {
        return _invoker.InvokeAsync<ResearchSubjectDto>(Service, "UpdateSubjectStatusAsync", new Dictionary<string, object?> { ["id"] = id, ["status"] = status }, ct);
    }
}
