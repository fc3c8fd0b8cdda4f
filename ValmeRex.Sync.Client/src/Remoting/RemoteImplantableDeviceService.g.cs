namespace ValmeRex.Sync.Client.Remoting;

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteImplantableDeviceService : IImplantableDeviceService
{
    private const string Service = "ImplantableDeviceService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteImplantableDeviceService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<ImplantableDeviceDto>>> GetPatientDevicesAsync(Guid patientId, CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<ImplantableDeviceDto>>(Service, nameof(IImplantableDeviceService.GetPatientDevicesAsync), new Dictionary<string, object?> { ["patientId"] = patientId }, ct);
    public Task<OperationResult<ImplantableDeviceDto>> GetDeviceByIdAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync<ImplantableDeviceDto>(Service, nameof(IImplantableDeviceService.GetDeviceByIdAsync), new Dictionary<string, object?> { ["id"] = id }, ct);
    public Task<OperationResult<ImplantableDeviceDto>> CreateDeviceAsync(ImplantableDeviceDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<ImplantableDeviceDto>(Service, nameof(IImplantableDeviceService.CreateDeviceAsync), new Dictionary<string, object?> { ["dto"] = dto }, ct);
    public Task<OperationResult<ImplantableDeviceDto>> UpdateDeviceAsync(Guid id, ImplantableDeviceDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<ImplantableDeviceDto>(Service, nameof(IImplantableDeviceService.UpdateDeviceAsync), new Dictionary<string, object?> { ["id"] = id, ["dto"] = dto }, ct);
    public Task<OperationResult> DeleteDeviceAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync(Service, nameof(IImplantableDeviceService.DeleteDeviceAsync), new Dictionary<string, object?> { ["id"] = id }, ct);
}
