/*
 * Carries one day's cash-closing input: counted amounts per payment method, an optional branch and
 * notes.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CashClosingSaveDto
{
    public DateTime Date { get; set; }
    public Guid? BranchId { get; set; }
    public Dictionary<PaymentMethod, decimal> Counted { get; set; } = new();
    public string? Notes { get; set; }
}
