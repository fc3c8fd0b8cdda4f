/*
 * Clinical pathways, tagged at the Clinical level. Pathway definitions are read, created or
 * updated, and deleted, and patients are enrolled in them and moved through their steps.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface ValmeRexalPathwayService
{
    Task<OperationResult<IEnumerable<ClinicalPathwayDto>>> GetAllAsync(CancellationToken ct = default);
    Task<OperationResult<ClinicalPathwayDto>> GetByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<ClinicalPathwayDto>> CreateOrUpdateAsync(ClinicalPathwayCreateUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);

    Task<OperationResult<IEnumerable<PatientPathwayDto>>> GetPatientPathwaysAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<PatientPathwayDto>> EnrollPatientAsync(PatientPathwayCreateDto dto, CancellationToken ct = default);
    /// <summary>
    /// Takes a patientPathwayId rather than the id of a ClinicalPathwayDto, so the step moves for
    /// one patient's pathway and not for the definition.
    /// </summary>
    Task<OperationResult> AdvanceStepAsync(Guid patientPathwayId, CancellationToken ct = default);
}
