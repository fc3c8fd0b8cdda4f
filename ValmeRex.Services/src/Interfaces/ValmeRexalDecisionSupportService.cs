/*
 * Clinical decision support, covering alert reads with an optional patient filter, alert creation,
 * acknowledgement and dismissal, rule maintenance, and evaluation of a patient that returns
 * alerts. Rules are created and updated through separate calls that take the same ClinicalRuleDto.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Exposed under the Clinical remote access level. Its alert members use ClinicalAlertDto, the same
/// type as ValmeRexalAlertService.
/// </summary>
[RemoteService(RemoteAccess.Clinical)]
public interface ValmeRexalDecisionSupportService
{
    // Alert operations
    Task<OperationResult<IEnumerable<ClinicalAlertDto>>> GetActiveAlertsAsync(Guid? patientId = null, CancellationToken cancellationToken = default);
    Task<OperationResult<ClinicalAlertDto>> CreateAlertAsync(ClinicalAlertCreateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes an employeeId and optional notes and returns a ClinicalAlertDto. By contrast,
    /// ValmeRexalAlertService.AcknowledgeAsync takes only the id and returns no alert.
    /// </summary>
    Task<OperationResult<ClinicalAlertDto>> AcknowledgeAlertAsync(Guid alertId, Guid employeeId, string notes = null, CancellationToken cancellationToken = default);
    Task<OperationResult<ClinicalAlertDto>> DismissAlertAsync(Guid alertId, CancellationToken cancellationToken = default);

    // Rule operations
    Task<OperationResult<IEnumerable<ClinicalRuleDto>>> GetRulesAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<ClinicalRuleDto>> CreateRuleAsync(ClinicalRuleDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// The update takes no separate id, so the target rule has to be identified inside the DTO.
    /// </summary>
    Task<OperationResult<ClinicalRuleDto>> UpdateRuleAsync(ClinicalRuleDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteRuleAsync(Guid id, CancellationToken cancellationToken = default);

    // Evaluation
    Task<OperationResult<IEnumerable<ClinicalAlertDto>>> EvaluatePatientAsync(Guid patientId, Guid? examinationId = null, CancellationToken cancellationToken = default);
}
