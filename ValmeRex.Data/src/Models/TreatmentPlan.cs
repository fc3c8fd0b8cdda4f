namespace ValmeRex.Data.Models;

/// <summary>
/// A dental treatment plan: phased items, possibly in alternative options (A, B, ...), presented to
/// and accepted or declined by the patient.
/// </summary>
public class TreatmentPlan : BaseEntity
{
    public Guid PatientId { get; set; }
    public virtual Patient Patient { get; set; } = null!;
    public Guid? DoctorEmployeeId { get; set; }

    public string Title { get; set; } = string.Empty;
    public TreatmentPlanStatus Status { get; set; }
    public string? Notes { get; set; }
    public DateTime? PresentedAt { get; set; }
    public DateTime? AcceptedAt { get; set; }
    public string? ChosenOption { get; set; }
    public Guid? AcceptanceSignatureId { get; set; }

    public virtual ICollection<TreatmentPlanItem> Items { get; set; } = new List<TreatmentPlanItem>();
}
