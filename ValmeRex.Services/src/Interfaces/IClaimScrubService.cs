/*
 * Claim scrubbing, tagged for remote access at the Billing level. Scrub rules are maintained
 * first, and then a claim is scrubbed by its insurance claim id. Both the scrub and the later log
 * read return ClaimScrubLogDto entries keyed by that same claim id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Billing)]
public interface IClaimScrubService
{
    Task<OperationResult<IEnumerable<ClaimScrubRuleDto>>> GetRulesAsync(CancellationToken ct = default);
    Task<OperationResult<ClaimScrubRuleDto>> CreateOrUpdateRuleAsync(ClaimScrubRuleCreateUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteRuleAsync(Guid id, CancellationToken ct = default);

    Task<OperationResult<IEnumerable<ClaimScrubLogDto>>> ScrubClaimAsync(Guid insuranceClaimId, CancellationToken ct = default);
    Task<OperationResult<IEnumerable<ClaimScrubLogDto>>> GetLogsAsync(Guid insuranceClaimId, CancellationToken ct = default);
}
