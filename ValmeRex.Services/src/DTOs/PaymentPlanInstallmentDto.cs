/*
 * One scheduled instalment of a plan; PaidDate is nullable, so an unpaid row can leave it empty
 * while DueDate is always set.
 */
namespace ValmeRex.Services.DTOs;

public class PaymentPlanInstallmentDto
{
    public decimal Amount { get; set; }
    public DateTime DueDate { get; set; }
    public Guid Id { get; set; }
    public int InstallmentNumber { get; set; }
    public DateTime? PaidDate { get; set; }
    public string Status { get; set; } = string.Empty;
}
