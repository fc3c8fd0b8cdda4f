/*
 * Declares the clinical-access contract for SDOH screenings: list a patient's screenings, fetch
 * one by id, save through a single create-or-update call, and delete by id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;


namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface ISdohScreeningService
{
    Task<OperationResult<IEnumerable<SdohScreeningDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<SdohScreeningDto>> GetByIdAsync(Guid id, CancellationToken ct = default);
    /// <summary>
    /// One DTO type carries both new and existing screenings.
    /// </summary>
    Task<OperationResult<SdohScreeningDto>> CreateOrUpdateAsync(SdohScreeningCreateUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);
}
