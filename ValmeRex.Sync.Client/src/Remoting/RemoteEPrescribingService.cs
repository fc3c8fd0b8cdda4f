using ValmeRex.Services.DTOs;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Generated remote proxy for IEPrescribingService.
/// </summary>
[System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteEPrescribingService : IEPrescribingService
{
    private const string Service = "EPrescribingService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteEPrescribingService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<System.Collections.Generic.IEnumerable<EPrescriptionDto>>> GetPatientPrescriptionsAsync(System.Guid patientId, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<EPrescriptionDto>>(
            Service, "GetPatientPrescriptionsAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["patientId"] = patientId },
            cancellationToken);

    public Task<OperationResult<EPrescriptionDto>> GetPrescriptionByIdAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<EPrescriptionDto>(
            Service, "GetPrescriptionByIdAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["id"] = id },
            cancellationToken);

    public Task<OperationResult<EPrescriptionDto>> CreatePrescriptionAsync(EPrescriptionDto dto, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<EPrescriptionDto>(
            Service, "CreatePrescriptionAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto },
            cancellationToken);

    public Task<OperationResult<EPrescriptionDto>> UpdatePrescriptionAsync(EPrescriptionDto dto, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<EPrescriptionDto>(
            Service, "UpdatePrescriptionAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto },
            cancellationToken);

    public Task<OperationResult<EPrescriptionDto>> SendToPharmacyAsync(System.Guid id, System.Guid pharmacyId, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<EPrescriptionDto>(
            Service, "SendToPharmacyAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["id"] = id, ["pharmacyId"] = pharmacyId },
            cancellationToken);

    public Task<OperationResult> CancelPrescriptionAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync(
            Service, "CancelPrescriptionAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["id"] = id },
            cancellationToken);

    public Task<OperationResult> DeletePrescriptionAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync(
            Service, "DeletePrescriptionAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["id"] = id },
            cancellationToken);

    public Task<OperationResult<System.Collections.Generic.IEnumerable<PharmacyDto>>> GetPharmaciesAsync(System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<PharmacyDto>>(
            Service, "GetPharmaciesAsync",
            RemoteServiceInvoker.NoArguments,
            cancellationToken);

    public Task<OperationResult<PharmacyDto>> CreatePharmacyAsync(PharmacyDto dto, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<PharmacyDto>(
            Service, "CreatePharmacyAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto },
            cancellationToken);

    public Task<OperationResult> DeletePharmacyAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync(
            Service, "DeletePharmacyAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["id"] = id },
            cancellationToken);
}
