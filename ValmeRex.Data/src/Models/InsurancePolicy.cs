/*
 * Records a patient's insurance policy with a provider. It holds the policy, group and member
 * numbers, holder name and date range, and the coverage percentage, copay, deductible and annual
 * maximum. It also holds a primary flag and a status.
 */
namespace ValmeRex.Data.Models;

public class InsurancePolicy : BaseEntity
{
    public Guid PatientId { get; set; }
    public Guid InsuranceProviderId { get; set; }
    public string PolicyNumber { get; set; } = string.Empty;
    public string? GroupNumber { get; set; }
    public string? MemberId { get; set; }
    public string? PolicyHolderName { get; set; }
    public DateTime StartDate { get; set; }
    /// <summary>
    /// EndDate is nullable, so a policy can have no end date.
    /// </summary>
    public DateTime? EndDate { get; set; }
    /// <summary>
    /// CoveragePercentage is a plain decimal, and nothing here fixes whether 80 or 0.8 stands for
    /// eighty percent.
    /// </summary>
    public decimal CoveragePercentage { get; set; }
    public decimal? CoPay { get; set; }
    public decimal? Deductible { get; set; }
    public decimal? MaxAnnualCoverage { get; set; }
    /// <summary>
    /// IsPrimary starts false.
    /// </summary>
    public bool IsPrimary { get; set; }
    public InsurancePolicyStatus Status { get; set; }
    public string? Notes { get; set; }

    public virtual Patient Patient { get; set; } = null!;
    public virtual InsuranceProvider InsuranceProvider { get; set; } = null!;
}
