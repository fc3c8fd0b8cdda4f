/*
 * Summarizes one closed cash day: its totals, who closed it and whether it was reopened.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CashClosingSummaryDto
{
    public DateTime Date { get; set; }
    public decimal Expected { get; set; }
    public decimal Counted { get; set; }
    /// <summary>
    /// Counted 95 against expected 100 gives -5, a shortfall.
    /// </summary>
    public decimal Difference => Counted - Expected;
    public string? ClosedByName { get; set; }
    public DateTime ClosedAt { get; set; }
    public bool Reopened { get; set; }
}
