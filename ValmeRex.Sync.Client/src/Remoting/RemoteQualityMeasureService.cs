using System.CodeDom.Compiler;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteQualityMeasureService : ValmeRex.Services.Interfaces.IQualityMeasureService
{
    private const string Service = "QualityMeasureService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteQualityMeasureService(RemoteServiceInvoker invoker) => _invoker = invoker;

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.QualityMeasureDto>>> GetMeasuresAsync(System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.QualityMeasureDto>>(Service, "GetMeasuresAsync", RemoteServiceInvoker.NoArguments, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.QualityMeasureDto>> GetMeasureByIdAsync(System.Guid id, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.QualityMeasureDto>(Service, "GetMeasureByIdAsync", new System.Collections.Generic.Dictionary<string, object> { ["id"] = id }, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.QualityMeasureDto>> CreateMeasureAsync(ValmeRex.Services.DTOs.QualityMeasureDto dto, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.QualityMeasureDto>(Service, "CreateMeasureAsync", new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto }, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.QualityMeasureDto>> UpdateMeasureAsync(System.Guid id, ValmeRex.Services.DTOs.QualityMeasureDto dto, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.QualityMeasureDto>(Service, "UpdateMeasureAsync", new System.Collections.Generic.Dictionary<string, object> { ["id"] = id, ["dto"] = dto }, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult> DeleteMeasureAsync(System.Guid id, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteMeasureAsync", new System.Collections.Generic.Dictionary<string, object> { ["id"] = id }, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.QualityMeasureReportDto>>> GetReportsAsync(System.Guid measureId, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.QualityMeasureReportDto>>(Service, "GetReportsAsync", new System.Collections.Generic.Dictionary<string, object> { ["measureId"] = measureId }, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.QualityMeasureReportDto>> GenerateReportAsync(ValmeRex.Services.DTOs.QualityMeasureReportDto dto, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.QualityMeasureReportDto>(Service, "GenerateReportAsync", new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto }, ct);
    }
}
