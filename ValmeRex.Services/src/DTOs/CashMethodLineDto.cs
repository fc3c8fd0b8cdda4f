/*
 * Expected versus counted totals for one payment method.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CashMethodLineDto
{
    public PaymentMethod Method { get; set; }
    public int PaymentCount { get; set; }
    public decimal Expected { get; set; }
    public decimal? Counted { get; set; }
    /// <summary>
    /// Null until counted; counted 50 against expected 40 gives 10.
    /// </summary>
    public decimal? Difference => Counted.HasValue ? Counted.Value - Expected : null;
}
