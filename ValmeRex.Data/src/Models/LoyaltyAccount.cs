/*
 * Holds a patient's loyalty points as a total and an available balance, with tier, enrolment and
 * last activity dates, an active flag and the transactions posted to the account.
 */
namespace ValmeRex.Data.Models;

public class LoyaltyAccount : BaseEntity
{
    public Guid PatientId { get; set; }
    public int TotalPoints { get; set; }
    public int AvailablePoints { get; set; }
    public LoyaltyTier Tier { get; set; }
    public DateTime EnrolledDate { get; set; }
    public DateTime? LastActivityDate { get; set; }
    public bool IsActive { get; set; } = true;

    public virtual Patient? Patient { get; set; }
    public virtual ICollection<LoyaltyTransaction> Transactions { get; set; } = new List<LoyaltyTransaction>();
}
