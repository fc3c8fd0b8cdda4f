/*
 * Client-side IVaccinationService that forwards vaccine catalogue and patient vaccination record
 * operations to the RemoteServiceInvoker it is given. Every method sends the constant service
 * name, its own method name as a string, and either NoArguments or a new dictionary keyed by
 * parameter name. It also passes the cancellation token, which is CancellationToken.None when
 * callers omit it. Sequences and single DTOs come back through the generic InvokeAsync. Deletes
 * use the non-generic overload and return a plain OperationResult.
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
internal sealed class RemoteVaccinationService : IVaccinationService {
    private const string Service = "VaccinationService";
    private readonly RemoteServiceInvoker _invoker;
    public RemoteVaccinationService(RemoteServiceInvoker invoker) { _invoker = invoker; }

    /// <summary>
    /// Active and all-vaccine listings are separate remote methods returning the same DTO type; no
    /// filtering between them is done here.
    /// </summary>
    public Task<OperationResult<IEnumerable<VaccineDto>>> GetActiveVaccinesAsync(CancellationToken cancellationToken = default) => _invoker.InvokeAsync<IEnumerable<VaccineDto>>(Service, "GetActiveVaccinesAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    public Task<OperationResult<IEnumerable<VaccinationRecordDto>>> GetPatientRecordsAsync(Guid patientId, CancellationToken cancellationToken = default) => _invoker.InvokeAsync<IEnumerable<VaccinationRecordDto>>(Service, "GetPatientRecordsAsync", new Dictionary<string, object?>{ ["patientId"] = patientId }, cancellationToken);
    /// <summary>
    /// Due vaccinations for the patient are not worked out locally; only the patient id is sent.
    /// </summary>
    public Task<OperationResult<IEnumerable<VaccinationDueDto>>> GetDueVaccinationsAsync(Guid patientId, CancellationToken cancellationToken = default) => _invoker.InvokeAsync<IEnumerable<VaccinationDueDto>>(Service, "GetDueVaccinationsAsync", new Dictionary<string, object?>{ ["patientId"] = patientId }, cancellationToken);
    public Task<OperationResult<VaccinationRecordDto>> CreateRecordAsync(VaccinationRecordCreateDto dto, CancellationToken cancellationToken = default) => _invoker.InvokeAsync<VaccinationRecordDto>(Service, "CreateRecordAsync", new Dictionary<string, object?>{ ["dto"] = dto }, cancellationToken);
    /// <summary>
    /// The record id is sent separately from the create DTO, which doubles as the update payload.
    /// </summary>
    public Task<OperationResult<VaccinationRecordDto>> UpdateRecordAsync(Guid id, VaccinationRecordCreateDto dto, CancellationToken cancellationToken = default) => _invoker.InvokeAsync<VaccinationRecordDto>(Service, "UpdateRecordAsync", new Dictionary<string, object?>{ ["id"] = id, ["dto"] = dto }, cancellationToken);
    public Task<OperationResult> DeleteRecordAsync(Guid id, CancellationToken cancellationToken = default) => _invoker.InvokeAsync(Service, "DeleteRecordAsync", new Dictionary<string, object?>{ ["id"] = id }, cancellationToken);
    /// <summary>
    /// No patient id is sent, so this request carries no patient filter in its arguments.
    /// </summary>
    public Task<OperationResult<IEnumerable<VaccinationRecordDto>>> GetOverdueRecordsAsync(CancellationToken cancellationToken = default) => _invoker.InvokeAsync<IEnumerable<VaccinationRecordDto>>(Service, "GetOverdueRecordsAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    public Task<OperationResult<IEnumerable<VaccineDto>>> GetAllVaccinesAsync(CancellationToken cancellationToken = default) => _invoker.InvokeAsync<IEnumerable<VaccineDto>>(Service, "GetAllVaccinesAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    public Task<OperationResult<VaccineDto>> CreateVaccineAsync(VaccineDto dto, CancellationToken cancellationToken = default) => _invoker.InvokeAsync<VaccineDto>(Service, "CreateVaccineAsync", new Dictionary<string, object?>{ ["dto"] = dto }, cancellationToken);
    /// <summary>
    /// Unlike record updates, vaccine updates send only the DTO, so the vaccine's identity must be
    /// carried inside it.
    /// </summary>
    public Task<OperationResult<VaccineDto>> UpdateVaccineAsync(VaccineDto dto, CancellationToken cancellationToken = default) => _invoker.InvokeAsync<VaccineDto>(Service, "UpdateVaccineAsync", new Dictionary<string, object?>{ ["dto"] = dto }, cancellationToken);
    /// <summary>
    /// Takes only the id and, like record deletion, returns a plain OperationResult with no DTO.
    /// </summary>
    public Task<OperationResult> DeleteVaccineAsync(Guid id, CancellationToken cancellationToken = default) => _invoker.InvokeAsync(Service, "DeleteVaccineAsync", new Dictionary<string, object?>{ ["id"] = id }, cancellationToken);
}
