/*
 * Describes an instalment plan for one invoice and one patient, with its schedule settings and its
 * rows as PaymentPlanInstallmentDto items.
 */
namespace ValmeRex.Services.DTOs;

public class PaymentPlanDto
{
    public int DaysBetweenInstallments { get; set; }
    public Guid Id { get; set; }
    public decimal InstallmentAmount { get; set; }
    /// <summary>
    /// Starts as an empty list, so a plan with no rows needs no null check unless a caller assigns
    /// null.
    /// </summary>
    public List<PaymentPlanInstallmentDto> Installments { get; set; } = new();
    public Guid InvoiceId { get; set; }
    public string? InvoiceNumber { get; set; }
    public string? Notes { get; set; }
    public int NumberOfInstallments { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public DateTime StartDate { get; set; }
    /// <summary>
    /// Plain text rather than an enum, so any value is accepted here.
    /// </summary>
    public string Status { get; set; } = string.Empty;
    public decimal TotalAmount { get; set; }
}
