namespace ValmeRex.Sync.Client.Remoting;

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteGrowthChartService : IGrowthChartService
{
    private const string Service = "GrowthChartService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteGrowthChartService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<GrowthMeasurementDto>>> GetPatientMeasurementsAsync(Guid patientId, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<IEnumerable<GrowthMeasurementDto>>(Service, nameof(IGrowthChartService.GetPatientMeasurementsAsync), new Dictionary<string, object?> { ["patientId"] = patientId }, cancellationToken);
    public Task<OperationResult<GrowthMeasurementDto>> GetMeasurementByIdAsync(Guid id, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<GrowthMeasurementDto>(Service, nameof(IGrowthChartService.GetMeasurementByIdAsync), new Dictionary<string, object?> { ["id"] = id }, cancellationToken);
    public Task<OperationResult<GrowthMeasurementDto>> AddMeasurementAsync(GrowthMeasurementCreateDto dto, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<GrowthMeasurementDto>(Service, nameof(IGrowthChartService.AddMeasurementAsync), new Dictionary<string, object?> { ["dto"] = dto }, cancellationToken);
    public Task<OperationResult<GrowthMeasurementDto>> UpdateMeasurementAsync(Guid id, GrowthMeasurementCreateDto dto, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<GrowthMeasurementDto>(Service, nameof(IGrowthChartService.UpdateMeasurementAsync), new Dictionary<string, object?> { ["id"] = id, ["dto"] = dto }, cancellationToken);
    public Task<OperationResult> DeleteMeasurementAsync(Guid id, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync(Service, nameof(IGrowthChartService.DeleteMeasurementAsync), new Dictionary<string, object?> { ["id"] = id }, cancellationToken);
}
