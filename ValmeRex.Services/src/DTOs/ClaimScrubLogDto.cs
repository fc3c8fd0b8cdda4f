/*
 * Records one scrub rule's result for an insurance claim, including whether that result was
 * overridden and why.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ClaimScrubLogDto
{
    public Guid Id { get; set; }
    public Guid InsuranceClaimId { get; set; }
    public string? RuleName { get; set; }
    public ClaimScrubResult Result { get; set; }
    public string? Message { get; set; }
    public DateTime ScrubDate { get; set; }
    public bool WasOverridden { get; set; }
    public string? OverrideReason { get; set; }
    public string ResultName => Result.ToString();
}
