/*
 * Records the result of checking one insurance claim, optionally against a specific rule, and
 * whether that result was overridden.
 */
namespace ValmeRex.Data.Models;

public class ClaimScrubLog : BaseEntity
{
    public Guid InsuranceClaimId { get; set; }
    public Guid? RuleId { get; set; }
    public ClaimScrubResult Result { get; set; }
    public string? Message { get; set; }
    public DateTime ScrubDate { get; set; }
    public ClaimScrubRule? Rule { get; set; }
    public bool WasOverridden { get; set; }
    public string? OverrideReason { get; set; }
}
