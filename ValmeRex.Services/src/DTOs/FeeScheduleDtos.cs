/*
 * Describes fee schedules and their priced items. The item read shape combines two sets of fields.
 * One is service pricing: standard, insurance, minimum and maximum prices. The other is insurance
 * contract terms: procedure code, contracted rate, allowed amount, copay, coverage percentage and
 * pre-authorization flag. The item create shape carries only the contract terms and links to a
 * schedule through InsuranceFeeScheduleId rather than FeeScheduleId.
 */
namespace ValmeRex.Services.DTOs;

public class FeeScheduleDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Currency { get; set; }
    public DateTime? EffectiveFrom { get; set; }
    public DateTime? EffectiveTo { get; set; }
    public bool IsActive { get; set; }
    public int ItemCount { get; set; }
}

public class FeeScheduleItemDto
{
    public Guid Id { get; set; }
    public Guid? FeeScheduleId { get; set; }
    public Guid? ServiceId { get; set; }
    public string? ServiceName { get; set; }
    public Guid? InsuranceProviderId { get; set; }
    public string? InsuranceProviderName { get; set; }
    public string? ServiceCode { get; set; }
    /// <summary>
    /// A separate property from the nullable ServiceName above; it defaults to empty text.
    /// </summary>
    public string ServiceName2 { get; set; } = string.Empty;
    public decimal StandardPrice { get; set; }
    public decimal? InsurancePrice { get; set; }
    public decimal? MinPrice { get; set; }
    public decimal? MaxPrice { get; set; }
    /// <summary>
    /// Items start active unless set otherwise.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public string? Notes { get; set; }
    public string? ProcedureCode { get; set; }
    public string? ProcedureDescription { get; set; }
    /// <summary>
    /// Unlike the other amounts, a non-nullable decimal, so an unset rate reads as 0.
    /// </summary>
    public decimal ContractedRate { get; set; }
    public decimal? MaxAllowedAmount { get; set; }
    public decimal? CopayAmount { get; set; }
    public decimal? CoveragePercentage { get; set; }
    public bool RequiresPreAuth { get; set; }
}

public class FeeScheduleItemCreateDto
{
    public Guid? InsuranceFeeScheduleId { get; set; }
    public string? ProcedureCode { get; set; }
    public string? ProcedureDescription { get; set; }
    public decimal ContractedRate { get; set; }
    public decimal? MaxAllowedAmount { get; set; }
    public decimal? CopayAmount { get; set; }
    public decimal? CoveragePercentage { get; set; }
    public bool RequiresPreAuth { get; set; }
}
