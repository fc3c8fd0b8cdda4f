/*
 * A drug formulary, optionally tied to an insurance provider, with an effective date range, an
 * active flag and a count of its items.
 */
namespace ValmeRex.Services.DTOs;

public class DrugFormularyDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public Guid? InsuranceProviderId { get; set; }
    public string? InsuranceProviderName { get; set; }
    public DateTime EffectiveFrom { get; set; }
    public DateTime? EffectiveTo { get; set; }
    public bool IsActive { get; set; }
    public int ItemCount { get; set; }
}
