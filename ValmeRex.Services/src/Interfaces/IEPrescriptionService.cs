/*
 * Declares a second prescription contract over the same EPrescriptionDto, with one
 * create-or-update call that takes its own create/update DTO. Unlike IEPrescribingService, it
 * carries no RemoteService attribute.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

public interface IEPrescriptionService
{
    Task<OperationResult<IEnumerable<EPrescriptionDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<EPrescriptionDto>> GetByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<EPrescriptionDto>> CreateOrUpdateAsync(EPrescriptionCreateUpdateDto dto, CancellationToken ct = default);
    /// <summary>
    /// Sending takes only the prescription id, with no pharmacy argument.
    /// </summary>
    Task<OperationResult> SendAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult> CancelAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);
}
