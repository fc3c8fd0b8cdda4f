/*
 * Keeps an ordered set of claim scrub rules and runs them against an insurance claim, recording
 * one log row for each active rule. Rules are listed by SortOrder, created, updated and
 * soft-deleted. ScrubClaimAsync loads the claim and the active rules, builds a ClaimScrubLog for
 * each rule, saves them all in one call and returns them as DTOs. GetLogsAsync reads those rows
 * back later, newest first, taking the rule name from the Rule navigation. Any exception is
 * returned as a failed OperationResult holding its message.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Claim scrubbing service.
/// </summary>
public class ClaimScrubService : IClaimScrubService
{
    private readonly ServerDbContext _context;

    public ClaimScrubService(ServerDbContext context)
    {
        _context = context;
    }

    public async Task<OperationResult<IEnumerable<ClaimScrubRuleDto>>> GetRulesAsync(
        CancellationToken ct = default)
    {
        try
        {
            // SortOrder is the same order in which ScrubClaimAsync applies the rules; inactive
            // rules are listed here, but soft-deleted ones are not.
            var items = await _context.Set<ClaimScrubRule>()
                .Where(r => !r.IsDeleted)
                .OrderBy(r => r.SortOrder)
                .Select(r => new ClaimScrubRuleDto
                {
                    Id = r.Id, RuleName = r.RuleName, Description = r.Description,
                    RuleExpression = r.RuleExpression, ResultLevel = r.ResultLevel,
                    ErrorMessage = r.ErrorMessage, IsActive = r.IsActive, SortOrder = r.SortOrder
                })
                .ToListAsync(ct);
            return OperationResult<IEnumerable<ClaimScrubRuleDto>>.Success(items);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<ClaimScrubRuleDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ClaimScrubRuleDto>> CreateOrUpdateRuleAsync(
        ClaimScrubRuleCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            ClaimScrubRule entity;
            // Update when an Id is given, otherwise insert. An unmatched Id throws and comes back
            // as a Failure with the message Not found.
            if (dto.Id.HasValue)
            {
                entity = await _context.Set<ClaimScrubRule>().FindAsync(new object[] { dto.Id.Value }, ct)
                    ?? throw new InvalidOperationException("Not found");
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                entity = new ClaimScrubRule();
                _context.Set<ClaimScrubRule>().Add(entity);
            }
            entity.RuleName = dto.RuleName;
            entity.Description = dto.Description;
            entity.RuleExpression = dto.RuleExpression;
            entity.ResultLevel = dto.ResultLevel;
            entity.ErrorMessage = dto.ErrorMessage;
            entity.IsActive = dto.IsActive;
            entity.SortOrder = dto.SortOrder;
            await _context.SaveChangesAsync(ct);
            // Mapped after saving, so a key assigned during the save appears as Id.
            return OperationResult<ClaimScrubRuleDto>.Success(new ClaimScrubRuleDto
            {
                Id = entity.Id, RuleName = entity.RuleName, Description = entity.Description,
                RuleExpression = entity.RuleExpression, ResultLevel = entity.ResultLevel,
                ErrorMessage = entity.ErrorMessage, IsActive = entity.IsActive, SortOrder = entity.SortOrder
            });
        }
        catch (Exception ex) { return OperationResult<ClaimScrubRuleDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteRuleAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _context.Set<ClaimScrubRule>().FindAsync(new object[] { id }, ct);
            if (entity is null) { var r = new OperationResult(); r.AddNotFoundError("Rule"); return r; }
            // Soft delete: only the flag and timestamp change, so the rule leaves GetRulesAsync
            // and later scrubs, while existing logs keep its RuleId.
            entity.IsDeleted = true;
            entity.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<ClaimScrubLogDto>>> ScrubClaimAsync(
        Guid insuranceClaimId, CancellationToken ct = default)
    {
        try
        {
            var claim = await _context.Set<InsuranceClaim>().FindAsync(new object[] { insuranceClaimId }, ct);
            // A missing claim returns a not-found error for Claim before any rule is read.
            if (claim is null) { var r = new OperationResult<IEnumerable<ClaimScrubLogDto>>(); r.AddNotFoundError("Claim"); return r; }

            // Only active, non-deleted rules run, in SortOrder. When there are none, no logs are
            // added and an empty list is returned.
            var rules = await _context.Set<ClaimScrubRule>()
                .Where(r => r.IsActive && !r.IsDeleted)
                .OrderBy(r => r.SortOrder)
                .ToListAsync(ct);

            var logs = new List<ClaimScrubLog>();
            foreach (var rule in rules)
            {
                // Each log starts as a Pass and changes only when its rule fails.
                var log = new ClaimScrubLog
                {
                    InsuranceClaimId = insuranceClaimId, RuleId = rule.Id,
                    Result = ClaimScrubResult.Pass, Message = "Passed", ScrubDate = DateTime.UtcNow
                };
                // The only check evaluated: a rule whose expression is exactly RequireDiagnosis
                // fails when the claim has no ExaminationId. The log then takes the rule's
                // ResultLevel and its ErrorMessage, or Missing diagnosis when that message is
                // null. Any other expression leaves the log at Pass.
                if (rule.RuleExpression == "RequireDiagnosis" && claim.ExaminationId == null)
                {
                    log.Result = rule.ResultLevel;
                    log.Message = rule.ErrorMessage ?? "Missing diagnosis";
                }
                logs.Add(log);
                // Kept in a local list as well as in the context, so the returned DTOs cover
                // exactly this run and not earlier scrubs of the same claim.
                _context.Set<ClaimScrubLog>().Add(log);
            }
            // One save covers every log of the run; each call adds new rows and leaves earlier
            // logs in place.
            await _context.SaveChangesAsync(ct);
            // The Select is lazy and reads the log Ids after the save. RuleName is looked up in
            // the already loaded rules list, so no extra query is made; WasOverridden and
            // OverrideReason keep their default values in these DTOs.
            return OperationResult<IEnumerable<ClaimScrubLogDto>>.Success(logs.Select(l => new ClaimScrubLogDto
            {
                Id = l.Id, InsuranceClaimId = l.InsuranceClaimId,
                RuleName = rules.FirstOrDefault(r => r.Id == l.RuleId)?.RuleName,
                Result = l.Result, Message = l.Message, ScrubDate = l.ScrubDate
            }));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<ClaimScrubLogDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<ClaimScrubLogDto>>> GetLogsAsync(
        Guid insuranceClaimId, CancellationToken ct = default)
    {
        try
        {
            // Returns logs from every stored run for the claim, newest ScrubDate first; a log
            // whose Rule is not loaded gets a null RuleName.
            var items = await _context.Set<ClaimScrubLog>()
                .Include(l => l.Rule)
                .Where(l => l.InsuranceClaimId == insuranceClaimId && !l.IsDeleted)
                .OrderByDescending(l => l.ScrubDate)
                .Select(l => new ClaimScrubLogDto
                {
                    Id = l.Id, InsuranceClaimId = l.InsuranceClaimId,
                    RuleName = l.Rule != null ? l.Rule.RuleName : null,
                    Result = l.Result, Message = l.Message, ScrubDate = l.ScrubDate,
                    WasOverridden = l.WasOverridden, OverrideReason = l.OverrideReason
                })
                .ToListAsync(ct);
            return OperationResult<IEnumerable<ClaimScrubLogDto>>.Success(items);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<ClaimScrubLogDto>>.Failure(ex.Message); }
    }
}
