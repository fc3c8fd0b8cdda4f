/*
 * One medication's coverage terms within a drug formulary: its tier, flags for prior
 * authorization, quantity limits and step therapy, a per-fill cap, and optional copay and
 * coinsurance amounts.
 */
namespace ValmeRex.Services.DTOs;

public class FormularyItemDto
{
    public Guid Id { get; set; }
    public Guid DrugFormularyId { get; set; }
    public Guid? MedicationId { get; set; }
    public string MedicationName { get; set; } = string.Empty;
    public int TierLevel { get; set; }
    public bool RequiresPriorAuth { get; set; }
    public bool HasQuantityLimit { get; set; }
    public int? MaxQuantityPerFill { get; set; }
    public bool HasStepTherapy { get; set; }
    public decimal? CopayAmount { get; set; }
    public decimal? CoinsurancePercent { get; set; }
    public string? Notes { get; set; }
}
