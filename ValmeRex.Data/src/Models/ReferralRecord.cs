/*
 * A referral of a patient in or out, naming the providers and specialty, with the reason, dates,
 * urgency and any insurance authorization number.
 */
namespace ValmeRex.Data.Models;

public class ReferralRecord : BaseEntity
{
    public Guid PatientId { get; set; }
    public virtual Patient Patient { get; set; } = null!;

    public ReferralDirection Direction { get; set; }
    /// <summary>
    /// ReferredFromProvider and ReferredToProvider are both nullable strings, not employee
    /// references.
    /// </summary>
    public string? ReferredFromProvider { get; set; }
    public string? ReferredToProvider { get; set; }
    public string? ReferredToSpecialty { get; set; }
    public string? Reason { get; set; }
    public string? ClinicalNotes { get; set; }
    public DateTime ReferralDate { get; set; }
    public DateTime? AppointmentDate { get; set; }
    public ReferralStatus Status { get; set; }
    public bool IsUrgent { get; set; }
    public string? InsuranceAuthNumber { get; set; }
}
