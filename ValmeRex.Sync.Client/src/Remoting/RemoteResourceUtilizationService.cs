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
internal sealed class RemoteResourceUtilizationService : IResourceUtilizationService
{
    private const string Service = "ResourceUtilizationService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteResourceUtilizationService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<ResourceUtilizationDto>>> GetRoomUtilizationAsync(DateTime date, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<IEnumerable<ResourceUtilizationDto>>(Service, "GetRoomUtilizationAsync", new Dictionary<string, object?> { ["date"] = date }, cancellationToken);
    }
    public Task<OperationResult<IEnumerable<DoctorUtilizationDto>>> GetDoctorUtilizationAsync(DateTime date, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<IEnumerable<DoctorUtilizationDto>>(Service, "GetDoctorUtilizationAsync", new Dictionary<string, object?> { ["date"] = date }, cancellationToken);
    }
}
