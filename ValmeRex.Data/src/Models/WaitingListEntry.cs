/*
 * A patient's request to be booked, with an optional preferred employee and service, preferred
 * date and time windows, priority, status and notify time.
 */
namespace ValmeRex.Data.Models;

public class WaitingListEntry : BaseEntity
{
    public Guid PatientId { get; set; }
    public virtual Patient Patient { get; set; } = null!;
    public Guid? PreferredEmployeeId { get; set; }
    public virtual Employee? PreferredEmployee { get; set; }
    public Guid? MedicalServiceId { get; set; }
    public virtual MedicalService? MedicalService { get; set; }

    public DateTime RequestedDate { get; set; }
    /// <summary>
    /// The date and time windows are separate nullable bounds, so either side can stay open. For
    /// example, PreferredDateFrom can be set while PreferredDateTo stays null.
    /// </summary>
    public DateTime? PreferredDateFrom { get; set; }
    public DateTime? PreferredDateTo { get; set; }
    public TimeSpan? PreferredTimeFrom { get; set; }
    public TimeSpan? PreferredTimeTo { get; set; }
    public WaitingListPriority Priority { get; set; }
    public WaitingListStatus Status { get; set; }
    public DateTime? NotifiedAt { get; set; }
    /// <summary>The booking made for this entry, once booked.</summary>
    public Guid? BookedAppointmentId { get; set; }
    public string? Notes { get; set; }
}
