namespace ValmeRex.Data.Models;

/// <summary>
/// A medication's coverage in a formulary: its tier and the restrictions and cost sharing that
/// apply.
/// </summary>
public class FormularyItem : BaseEntity
{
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

    public virtual DrugFormulary? DrugFormulary { get; set; }
    public virtual Medication? Medication { get; set; }
}
