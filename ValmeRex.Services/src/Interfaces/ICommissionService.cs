using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Commission reports, rule management and per-clinician default rate for the
/// practice owner.
/// </summary>
/// <remarks>
/// Reads are gated at Billing; the mutations are gated at Administration.
/// </remarks>
[RemoteService(RemoteAccess.Billing)]
public interface ICommissionService
{
    /// <summary>
    /// Compute the commission report for the given period.
    /// </summary>
    Task<OperationResult<CommissionReportDto>> GetReportAsync(DateTime from, DateTime to, CancellationToken cancellationToken = default);

    /// <summary>
    /// Clinician roster projection: id, name, default rate. The owner UI fetches
    /// this to populate the per-clinician overrides editor.
    /// </summary>
    Task<OperationResult<List<CommissionClinicianDto>>> GetCliniciansAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Persist a per-clinician default percentage. <c>null</c> clears the override.
    /// </summary>
    [RemoteAccess(RemoteAccess.Administration)]
    Task<OperationResult> SetDefaultPercentAsync(Guid employeeId, decimal? percent, CancellationToken cancellationToken = default);

    /// <summary>The commission rules.</summary>
    Task<OperationResult<List<CommissionRuleDto>>> GetRulesAsync(CancellationToken cancellationToken = default);

    /// <summary>Create (Id empty) or update (Id set) a commission rule.</summary>
    [RemoteAccess(RemoteAccess.Administration)]
    Task<OperationResult<CommissionRuleDto>> SaveRuleAsync(CommissionRuleDto dto, CancellationToken cancellationToken = default);

    /// <summary>Delete a commission rule.</summary>
    [RemoteAccess(RemoteAccess.Administration)]
    Task<OperationResult> DeleteRuleAsync(Guid id, CancellationToken cancellationToken = default);
}
