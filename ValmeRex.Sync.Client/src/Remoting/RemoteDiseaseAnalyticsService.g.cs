using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteDiseaseAnalyticsService : IDiseaseAnalyticsService
{
    private const string Service = "DiseaseAnalyticsService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteDiseaseAnalyticsService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<DiseasePatternDto>>> GetPatternAnalysisAsync(DiseasePatternFilterDto filter, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<IEnumerable<DiseasePatternDto>>(Service, "GetPatternAnalysisAsync", new Dictionary<string, object?>
        {
            ["filter"] = filter,
        }, cancellationToken);
    }
}
