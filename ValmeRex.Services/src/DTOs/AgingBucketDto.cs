/*
 * One aging range as a text label with its total amount and invoice count.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class AgingBucketDto
{
    public string Range { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public int InvoiceCount { get; set; }
}
