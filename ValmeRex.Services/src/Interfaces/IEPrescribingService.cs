/*
 * Declares the clinical contract for a patient's electronic prescriptions and for the pharmacies
 * they can be sent to. Prescriptions can be created, updated, sent, cancelled or deleted.
 * Pharmacies can be listed, created and deleted. Each operation is asynchronous and reports its
 * outcome through OperationResult.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface IEPrescribingService
{
    Task<OperationResult<IEnumerable<EPrescriptionDto>>> GetPatientPrescriptionsAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<EPrescriptionDto>> GetPrescriptionByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<EPrescriptionDto>> CreatePrescriptionAsync(EPrescriptionDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike most updates in these interfaces, this one takes no separate id, so the target
    /// prescription is identified only through the DTO.
    /// </summary>
    Task<OperationResult<EPrescriptionDto>> UpdatePrescriptionAsync(EPrescriptionDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Sending needs both the prescription id and a pharmacy id, such as one from
    /// GetPharmaciesAsync, and returns the prescription DTO.
    /// </summary>
    Task<OperationResult<EPrescriptionDto>> SendToPharmacyAsync(Guid id, Guid pharmacyId, CancellationToken cancellationToken = default);
    Task<OperationResult> CancelPrescriptionAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult> DeletePrescriptionAsync(Guid id, CancellationToken cancellationToken = default);

    Task<OperationResult<IEnumerable<PharmacyDto>>> GetPharmaciesAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<PharmacyDto>> CreatePharmacyAsync(PharmacyDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeletePharmacyAsync(Guid id, CancellationToken cancellationToken = default);
}
