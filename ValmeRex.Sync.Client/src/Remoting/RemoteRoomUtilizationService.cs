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
internal sealed class RemoteRoomUtilizationService : IRoomUtilizationService
{
    private const string Service = "RoomUtilizationService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteRoomUtilizationService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<RoomUtilizationDto>>> GetAllAsync(CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<RoomUtilizationDto>>(Service, "GetAllAsync", RemoteServiceInvoker.NoArguments, ct);
    }
    public Task<OperationResult<IEnumerable<RoomUtilizationDto>>> GetByDateRangeAsync(DateTime start, DateTime end, CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<RoomUtilizationDto>>(Service, "GetByDateRangeAsync", new Dictionary<string, object?> { ["start"] = start, ["end"] = end }, ct);
    }
    public Task<OperationResult<RoomUtilizationDto>> CreateOrUpdateAsync(RoomUtilizationCreateUpdateDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<RoomUtilizationDto>(Service, "CreateOrUpdateAsync", new Dictionary<string, object?> { ["dto"] = dto }, ct);
    }
    public Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteAsync", new Dictionary<string, object?> { ["id"] = id }, ct);
    }
}
