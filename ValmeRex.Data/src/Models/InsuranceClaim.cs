/*
 * Records a claim against a patient's InsurancePolicy and InsuranceProvider. It holds claimed,
 * approved and paid amounts, patient responsibility, status, submission, processing and payment
 * dates, and a denial reason. It may be tied to an invoice and an examination.
 */
namespace ValmeRex.Data.Models;

public class InsuranceClaim : BaseEntity
{
    public string ClaimNumber { get; set; } = string.Empty;
    public Guid PatientId { get; set; }
    /// <summary>
    /// The claim stores its own InsuranceProviderId as well as the policy ID, even though
    /// InsurancePolicy also carries one.
    /// </summary>
    public Guid InsurancePolicyId { get; set; }
    public Guid InsuranceProviderId { get; set; }
    public Guid? InvoiceId { get; set; }
    public Guid? ExaminationId { get; set; }
    public DateTime ServiceDate { get; set; }
    public string? ServiceDescription { get; set; }
    /// <summary>
    /// DiagnosisCodes and ProcedureCodes are each held as a single string.
    /// </summary>
    public string? DiagnosisCodes { get; set; }
    public string? ProcedureCodes { get; set; }
    /// <summary>
    /// ClaimedAmount is required, while the approved, paid and patient amounts are nullable.
    /// </summary>
    public decimal ClaimedAmount { get; set; }
    public decimal? ApprovedAmount { get; set; }
    public decimal? PaidAmount { get; set; }
    public decimal? PatientResponsibility { get; set; }
    public InsuranceClaimStatus Status { get; set; }
    public DateTime? SubmissionDate { get; set; }
    public DateTime? ProcessedDate { get; set; }
    public DateTime? PaymentDate { get; set; }
    public string? DenialReason { get; set; }
    public string? Notes { get; set; }

    public virtual Patient Patient { get; set; } = null!;
    public virtual InsurancePolicy InsurancePolicy { get; set; } = null!;
    public virtual InsuranceProvider InsuranceProvider { get; set; } = null!;
    public virtual Invoice? Invoice { get; set; }
}
