namespace ValmeRex.Data.Models;

public class TreatmentPlanItem : BaseEntity
{
    public Guid TreatmentPlanId { get; set; }
    public virtual TreatmentPlan TreatmentPlan { get; set; } = null!;

    public int Phase { get; set; } = 1;
    /// <summary>Null for an item in every option, else the option letter.</summary>
    public string? Option { get; set; }
    public int SortOrder { get; set; }
    public string? ToothNumber { get; set; }
    public string? Surfaces { get; set; }
    public Guid? MedicalServiceId { get; set; }
    public string? Code { get; set; }
    public string Description { get; set; } = string.Empty;
    public decimal Price { get; set; }
    public decimal Discount { get; set; }
    /// <summary>Set once the item has been performed as a dental procedure.</summary>
    public Guid? DentalProcedureId { get; set; }
}
