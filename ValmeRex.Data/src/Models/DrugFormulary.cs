namespace ValmeRex.Data.Models;

/// <summary>
/// A drug formulary, optionally an insurance provider's, valid from EffectiveFrom until
/// EffectiveTo (open-ended when null).
/// </summary>
public class DrugFormulary : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public Guid? InsuranceProviderId { get; set; }
    public DateTime EffectiveFrom { get; set; }
    public DateTime? EffectiveTo { get; set; }
    public bool IsActive { get; set; } = true;

    public virtual InsuranceProvider? InsuranceProvider { get; set; }
    public virtual ICollection<FormularyItem> Items { get; set; } = new List<FormularyItem>();
}
