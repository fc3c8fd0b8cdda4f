/*
 * One provider's claim count and total amount, used as a row in a per-provider summary.
 */
namespace ValmeRex.Services.DTOs;

public class ProviderClaimSummary
{
    public string ProviderName { get; set; } = string.Empty;
    public int ClaimsCount { get; set; }
    public decimal TotalAmount { get; set; }
}
