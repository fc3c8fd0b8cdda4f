/*
 * Holds one payment method's row in a breakdown: how many payments used it and their total Amount.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class PaymentMethodBreakdownDto
{
    public decimal Amount { get; set; }
    public int Count { get; set; }
    public PaymentMethod Method { get; set; }
}
