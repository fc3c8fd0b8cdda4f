/*
 * Refill limits for the medication named in MedicationName: maximum refills, minimum days between
 * refills, and whether approval may be automatic.
 */
namespace ValmeRex.Data.Models;

public class RefillRule : BaseEntity
{
    public string MedicationName { get; set; } = string.Empty;
    public int MaxRefills { get; set; }
    public int MinDaysBetweenRefills { get; set; }
    public bool AllowAutoApproval { get; set; }
    public bool RequiresReview { get; set; }
    public bool IsActive { get; set; } = true;
}
