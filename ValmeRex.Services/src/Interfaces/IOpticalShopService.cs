/*
 * Contract for optometry records in two groups, marked for Clinical remote access. Eye
 * prescriptions are listed by patient, fetched, created, updated and deleted. Lens orders are
 * listed by patient or as a pending set, created, moved to a new status and deleted. Prescription
 * create and update share one DTO, so update takes its target from the DTO rather than from an id
 * argument.
 */
namespace ValmeRex.Services.Interfaces;

using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;
using ValmeRex.Data.Models;

/// <summary>
/// LensOrderStatus comes from ValmeRex.Data.Models, so this contract depends directly on data-layer
/// types.
/// </summary>
[RemoteService(RemoteAccess.Clinical)]
public interface IOpticalShopService
{
    // Prescriptions
    Task<OperationResult<IEnumerable<EyePrescriptionDto>>> GetPrescriptionsByPatientAsync(
        Guid patientId, 
        CancellationToken ct = default);
    
    Task<OperationResult<EyePrescriptionDto>> GetPrescriptionByIdAsync(
        Guid id, 
        CancellationToken ct = default);
    
    Task<OperationResult<EyePrescriptionDto>> CreatePrescriptionAsync(
        EyePrescriptionCreateUpdateDto dto, 
        CancellationToken ct = default);
    
    Task<OperationResult<EyePrescriptionDto>> UpdatePrescriptionAsync(
        EyePrescriptionCreateUpdateDto dto, 
        CancellationToken ct = default);
    
    Task<OperationResult> DeletePrescriptionAsync(
        Guid id, 
        CancellationToken ct = default);

    // Lens Orders
    Task<OperationResult<IEnumerable<LensOrderDto>>> GetLensOrdersByPatientAsync(
        Guid patientId,
        CancellationToken ct = default);

    Task<OperationResult<IEnumerable<LensOrderDto>>> GetPendingLensOrdersAsync(
        CancellationToken ct = default);

    Task<OperationResult<LensOrderDto>> CreateLensOrderAsync(
        LensOrderCreateDto dto, 
        CancellationToken ct = default);
    
    /// <summary>
    /// The status is a LensOrderStatus enum value rather than free text like the status string in
    /// IOnlinePaymentService, so callers must pass one of the enum's values.
    /// </summary>
    Task<OperationResult<LensOrderDto>> UpdateLensOrderStatusAsync(
        Guid id, 
        LensOrderStatus status, 
        CancellationToken ct = default);
    
    Task<OperationResult> DeleteLensOrderAsync(
        Guid id, 
        CancellationToken ct = default);
}
