/*
 * Clinical decision support contract, tagged for remote access at the Clinical level. Rules are
 * kept through one create-or-update call plus delete, and alerts are read either for one patient
 * or across all active alerts.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface ICdsService
{
    Task<OperationResult<IEnumerable<CdsRuleDto>>> GetRulesAsync(CancellationToken ct = default);
    Task<OperationResult<CdsRuleDto>> CreateOrUpdateRuleAsync(CdsRuleCreateUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteRuleAsync(Guid id, CancellationToken ct = default);

    Task<OperationResult<IEnumerable<CdsAlertDto>>> GetAlertsForPatientAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<IEnumerable<CdsAlertDto>>> GetActiveAlertsAsync(CancellationToken ct = default);
    /// <summary>
    /// overrideReason defaults to null, so an acknowledgement can be sent without any reason text.
    /// </summary>
    Task<OperationResult> AcknowledgeAlertAsync(Guid alertId, string overrideReason = null, CancellationToken ct = default);
}
