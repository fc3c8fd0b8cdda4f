/*
 * Clinical alert lifecycle: active and per-patient reads, creation, acknowledgement, resolution
 * with notes, snoozing until a given time, and deletion. It carries no RemoteService attribute,
 * unlike the decision support interface that shares ClinicalAlertDto.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

public interface ValmeRexalAlertService
{
    Task<OperationResult<IEnumerable<ClinicalAlertDto>>> GetActiveAlertsAsync(CancellationToken ct = default);
    Task<OperationResult<IEnumerable<ClinicalAlertDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<ClinicalAlertDto>> CreateAsync(ClinicalAlertCreateDto dto, CancellationToken ct = default);
    /// <summary>
    /// Acknowledgement takes only the alert id and returns no alert.
    /// </summary>
    Task<OperationResult> AcknowledgeAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult> ResolveAsync(Guid id, string notes, CancellationToken ct = default);
    Task<OperationResult> SnoozeAsync(Guid id, DateTime snoozeUntil, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);
}
