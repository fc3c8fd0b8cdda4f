/*
 * Names a price list with an optional currency, an effective date range and its Items.
 */
namespace ValmeRex.Data.Models;

public class FeeSchedule : NamedEntity
{
    public string? Description { get; set; }
    public string? Currency { get; set; }
    /// <summary>
    /// Both effective dates are nullable, so the range can be open at either end.
    /// </summary>
    public DateTime? EffectiveFrom { get; set; }
    public DateTime? EffectiveTo { get; set; }
    public bool IsActive { get; set; } = true;

    public virtual ICollection<FeeScheduleItem> Items { get; set; } = new List<FeeScheduleItem>();
}
