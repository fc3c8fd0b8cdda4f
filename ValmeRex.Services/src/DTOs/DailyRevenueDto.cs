/*
 * One day's revenue amount and invoice count.
 */
namespace ValmeRex.Services.DTOs;

public class DailyRevenueDto
{
    public DateTime Date { get; set; }
    public decimal Amount { get; set; }
    public int InvoiceCount { get; set; }
}
