/*
 * Declares the clinical contract for a patient's family medical history entries, with
 * list-by-patient, fetch, create, update and delete calls that all report through OperationResult.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface IFamilyMedicalHistoryService
{
    Task<OperationResult<IEnumerable<FamilyMedicalHistoryDto>>> GetPatientFamilyHistoryAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<FamilyMedicalHistoryDto>> GetFamilyHistoryByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<FamilyMedicalHistoryDto>> CreateFamilyHistoryAsync(FamilyMedicalHistoryDto dto, CancellationToken ct = default);
    /// <summary>
    /// Update takes the entry id separately and reuses the same DTO type used for reads and
    /// creation.
    /// </summary>
    Task<OperationResult<FamilyMedicalHistoryDto>> UpdateFamilyHistoryAsync(Guid id, FamilyMedicalHistoryDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteFamilyHistoryAsync(Guid id, CancellationToken ct = default);
}
