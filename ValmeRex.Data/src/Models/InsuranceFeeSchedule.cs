namespace ValmeRex.Data.Models;

/// <summary>
/// The rates contracted with one insurance provider for a period; its lines are FeeScheduleItems.
/// </summary>
public class InsuranceFeeSchedule : NamedEntity
{
    public Guid InsuranceProviderId { get; set; }
    public DateTime EffectiveDate { get; set; }
    public DateTime? ExpirationDate { get; set; }
    public FeeScheduleStatus Status { get; set; }
    public string? Notes { get; set; }

    public virtual InsuranceProvider? InsuranceProvider { get; set; }
    public virtual ICollection<FeeScheduleItem> Items { get; set; } = new List<FeeScheduleItem>();
}
