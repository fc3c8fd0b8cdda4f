/*
 * Fields fall into two groups. One is service pricing: the service, standard and insurance prices,
 * and price bounds. The other is contracted procedure rates: code, rate, copay, coverage, maximum
 * allowed and whether pre-authorisation is needed.
 */
namespace ValmeRex.Data.Models;

/// <summary>
/// A price line of a FeeSchedule (service prices) or of an InsuranceFeeSchedule (contracted
/// procedure rates).
/// </summary>
public class FeeScheduleItem : BaseEntity
{
    /// <summary>
    /// Both parent IDs are nullable, and the one that is set tells which kind of schedule owns the
    /// line.
    /// </summary>
    public Guid? FeeScheduleId { get; set; }
    public Guid? InsuranceFeeScheduleId { get; set; }

    public Guid? ServiceId { get; set; }
    public string? ServiceCode { get; set; }
    public string ServiceName { get; set; } = string.Empty;
    public decimal StandardPrice { get; set; }
    public decimal? InsurancePrice { get; set; }
    /// <summary>
    /// MinPrice and MaxPrice are optional bounds that sit beside StandardPrice.
    /// </summary>
    public decimal? MinPrice { get; set; }
    public decimal? MaxPrice { get; set; }
    public Guid? InsuranceProviderId { get; set; }
    public bool IsActive { get; set; } = true;
    public string? Notes { get; set; }

    public string? ProcedureCode { get; set; }
    public string? ProcedureDescription { get; set; }
    /// <summary>
    /// ContractedRate is non-nullable, so a service-price line still holds 0 here.
    /// </summary>
    public decimal ContractedRate { get; set; }
    public decimal? CopayAmount { get; set; }
    public decimal? CoveragePercentage { get; set; }
    public decimal? MaxAllowedAmount { get; set; }
    public bool RequiresPreAuth { get; set; }

    public virtual MedicalService? Service { get; set; }
    public virtual InsuranceProvider? InsuranceProvider { get; set; }
}
