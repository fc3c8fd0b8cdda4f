/*
 * One collected payment credited to a doctor, with the percent applied and the resulting
 * commission.
 */
namespace ValmeRex.Services.DTOs;

public class CommissionLineDto
{
    public DateTime PaymentDate { get; set; }
    public string? PatientName { get; set; }
    public string InvoiceNumber { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public int? ToothNumber { get; set; }
    public decimal Collected { get; set; }
    public decimal Percent { get; set; }
    public decimal Commission { get; set; }
}
