/*
 * Shapes for insurance: providers with policy and active-claim counts, per-patient policies,
 * claims with claimed, approved and paid amounts, an aggregate statistics shape, and fee schedules
 * in read and create/update forms. Policies and claims carry their Status as free strings, while
 * fee schedules use the FeeScheduleStatus enum. Related records appear as ids with optional
 * display names, so the shapes hold no object graph. Money and rates are decimals, and collection
 * properties start as empty lists rather than null.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class InsuranceProviderDto
{
    public Guid Id { get; set; }
    public string? Code { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? Address { get; set; }
    public string? ContactPerson { get; set; }
    public string? Website { get; set; }
    public bool IsActive { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Counts supplied with the provider rather than lists of its policies or claims.
    /// </summary>
    public int PoliciesCount { get; set; }
    public int ActiveClaimsCount { get; set; }
}

public class InsurancePolicyDto
{
    public Guid Id { get; set; }
    public string PolicyNumber { get; set; } = string.Empty;
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid InsuranceProviderId { get; set; }
    public string? InsuranceProviderName { get; set; }
    public string? PolicyHolderName { get; set; }
    public string? MemberId { get; set; }
    public string? GroupNumber { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    /// <summary>
    /// A plain decimal with no range enforced here; it defaults to zero, while the other money
    /// terms on the policy are nullable.
    /// </summary>
    public decimal CoveragePercentage { get; set; }
    public decimal? MaxAnnualCoverage { get; set; }
    public decimal? Deductible { get; set; }
    public decimal? CoPay { get; set; }
    public bool IsPrimary { get; set; }
    public string Status { get; set; } = string.Empty;
    public string? Notes { get; set; }
}

public class InsuranceClaimDto
{
    public Guid Id { get; set; }
    public string ClaimNumber { get; set; } = string.Empty;
    public Guid InsurancePolicyId { get; set; }
    public string? PolicyNumber { get; set; }
    public Guid InsuranceProviderId { get; set; }
    public string? InsuranceProviderName { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? InvoiceId { get; set; }
    public string? InvoiceNumber { get; set; }
    public Guid? ExaminationId { get; set; }
    public DateTime ServiceDate { get; set; }
    public DateTime? SubmissionDate { get; set; }
    public decimal ClaimedAmount { get; set; }
    /// <summary>
    /// Approved and paid amounts are nullable, so an absent amount stays distinct from zero, unlike
    /// the non-nullable ClaimedAmount.
    /// </summary>
    public decimal? ApprovedAmount { get; set; }
    public decimal? PaidAmount { get; set; }
    public decimal? PatientResponsibility { get; set; }
    public string Status { get; set; } = string.Empty;
    public string? DenialReason { get; set; }
    public DateTime? ProcessedDate { get; set; }
    public DateTime? PaymentDate { get; set; }
    public string? ServiceDescription { get; set; }
    public string? DiagnosisCodes { get; set; }
    public string? ProcedureCodes { get; set; }
    public string? Notes { get; set; }
}

public class InsuranceStatisticsDto
{
    public int TotalProviders { get; set; }
    public int ActivePolicies { get; set; }
    public int PendingClaims { get; set; }
    public int ApprovedClaims { get; set; }
    public int DeniedClaims { get; set; }
    public decimal TotalClaimedAmount { get; set; }
    public decimal TotalApprovedAmount { get; set; }
    public decimal TotalPaidAmount { get; set; }
    /// <summary>
    /// Carried as given; nothing in this type computes it from the claim counts.
    /// </summary>
    public decimal ApprovalRate { get; set; }
    /// <summary>
    /// Starts as an empty list, so callers can add to it without a null check.
    /// </summary>
    public List<ProviderClaimSummary> ClaimsByProvider { get; set; } = new();
}

public class InsuranceFeeScheduleDto
{
    public Guid Id { get; set; }
    public Guid InsuranceProviderId { get; set; }
    public string? InsuranceProviderName { get; set; }
    public string Name { get; set; } = string.Empty;
    public DateTime EffectiveDate { get; set; }
    public DateTime? ExpirationDate { get; set; }
    public FeeScheduleStatus Status { get; set; }
    public List<FeeScheduleItemDto> Items { get; set; } = new();
    /// <summary>
    /// Returns the FeeScheduleStatus member name, recomputed on each read, so it always follows
    /// Status.
    /// </summary>
    public string StatusName => Status.ToString();
}

public class InsuranceFeeScheduleCreateUpdateDto
{
    /// <summary>
    /// Nullable, unlike the read shape's Id; this shape also takes Notes but has no Items or
    /// Status.
    /// </summary>
    public Guid? Id { get; set; }
    public Guid InsuranceProviderId { get; set; }
    public string Name { get; set; } = string.Empty;
    public DateTime EffectiveDate { get; set; }
    public DateTime? ExpirationDate { get; set; }
    public string? Notes { get; set; }
}
