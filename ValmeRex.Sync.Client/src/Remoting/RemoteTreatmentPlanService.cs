/*
 * Forwards treatment plan operations from the client through the RemoteServiceInvoker it is given.
 * The operations are listing a patient's plans, reading, saving, creating from a chart,
 * presenting, accepting, declining and deleting. Each interface method becomes one InvokeAsync
 * call with the constant service name, the method name and a per-call argument dictionary keyed by
 * parameter name. Every method except delete asks for a TreatmentPlanDto or a list of them back.
 */
#pragma warning disable
namespace ValmeRex.Sync.Client.Remoting;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteTreatmentPlanService : ITreatmentPlanService {
    private const string Service = "TreatmentPlanService";
    private readonly RemoteServiceInvoker _invoker;
    public RemoteTreatmentPlanService(RemoteServiceInvoker invoker) { _invoker = invoker; }

    public Task<OperationResult<List<TreatmentPlanDto>>> GetPatientPlansAsync(Guid patientId, CancellationToken cancellationToken) => _invoker.InvokeAsync<List<TreatmentPlanDto>>(Service, "GetPatientPlansAsync", new Dictionary<string, object?>{ ["patientId"] = patientId }, cancellationToken);
    public Task<OperationResult<TreatmentPlanDto>> GetPlanAsync(Guid id, CancellationToken cancellationToken) => _invoker.InvokeAsync<TreatmentPlanDto>(Service, "GetPlanAsync", new Dictionary<string, object?>{ ["id"] = id }, cancellationToken);
    /// <summary>
    /// Save takes only the DTO; whether it inserts or updates is not decided in this class.
    /// </summary>
    public Task<OperationResult<TreatmentPlanDto>> SavePlanAsync(TreatmentPlanSaveDto dto, CancellationToken cancellationToken) => _invoker.InvokeAsync<TreatmentPlanDto>(Service, "SavePlanAsync", new Dictionary<string, object?>{ ["dto"] = dto }, cancellationToken);
    /// <summary>
    /// doctorEmployeeId is optional; when null it is still included under its key with a null
    /// value.
    /// </summary>
    public Task<OperationResult<TreatmentPlanDto>> CreateFromChartAsync(Guid patientId, Guid? doctorEmployeeId, CancellationToken cancellationToken) => _invoker.InvokeAsync<TreatmentPlanDto>(Service, "CreateFromChartAsync", new Dictionary<string, object?>{ ["patientId"] = patientId, ["doctorEmployeeId"] = doctorEmployeeId }, cancellationToken);
    public Task<OperationResult<TreatmentPlanDto>> MarkPresentedAsync(Guid id, CancellationToken cancellationToken) => _invoker.InvokeAsync<TreatmentPlanDto>(Service, "MarkPresentedAsync", new Dictionary<string, object?>{ ["id"] = id }, cancellationToken);
    /// <summary>
    /// Five arguments travel together: the chosen option string plus three optional capture fields,
    /// signature data, signer name and capturing user. Nulls are passed through as dictionary
    /// entries rather than dropped, and the signature data is sent exactly as given.
    /// </summary>
    public Task<OperationResult<TreatmentPlanDto>> AcceptAsync(Guid id, string option, string? signatureData, string? signedByName, Guid? capturedByUserId, CancellationToken cancellationToken) => _invoker.InvokeAsync<TreatmentPlanDto>(Service, "AcceptAsync", new Dictionary<string, object?>{ ["id"] = id, ["option"] = option, ["signatureData"] = signatureData, ["signedByName"] = signedByName, ["capturedByUserId"] = capturedByUserId }, cancellationToken);
    public Task<OperationResult<TreatmentPlanDto>> DeclineAsync(Guid id, CancellationToken cancellationToken) => _invoker.InvokeAsync<TreatmentPlanDto>(Service, "DeclineAsync", new Dictionary<string, object?>{ ["id"] = id }, cancellationToken);
    /// <summary>
    /// Unlike the calls above, delete uses the non-generic overload, so the caller gets a plain
    /// OperationResult with no plan DTO.
    /// </summary>
    public Task<OperationResult> DeletePlanAsync(Guid id, CancellationToken cancellationToken) => _invoker.InvokeAsync(Service, "DeletePlanAsync", new Dictionary<string, object?>{ ["id"] = id }, cancellationToken);
}
