namespace ValmeRex.Data.Models;

/// <summary>
/// One piece of dental lab work (crown, bridge, denture...) sent out to a DentalLab for a patient.
/// </summary>
public class LabCase : BaseEntity
{
    public Guid PatientId { get; set; }
    public Guid? DentalLabId { get; set; }
    public Guid? DoctorEmployeeId { get; set; }
    public LabCaseType CaseType { get; set; }
    public LabCaseStatus Status { get; set; }
    /// <summary>
    /// Tooth numbers joined with commas; null when none.
    /// </summary>
    public string? Teeth { get; set; }
    public string? Shade { get; set; }
    public string? Material { get; set; }
    public DateTime? SentDate { get; set; }
    public DateTime? DueDate { get; set; }
    public DateTime? ReceivedDate { get; set; }
    public DateTime? FittedDate { get; set; }
    public decimal LabCost { get; set; }
    public string? Notes { get; set; }

    public virtual Patient Patient { get; set; } = null!;
    public virtual DentalLab? DentalLab { get; set; }
}
