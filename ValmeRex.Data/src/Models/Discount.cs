/*
 * Defines a discount code with a type and a value. It can also carry a minimum amount, a maximum
 * discount, a use limit, a date window, a category and a single-patient restriction.
 */
namespace ValmeRex.Data.Models;

public class Discount : NamedEntity
{
    public string Code { get; set; } = string.Empty;
    public string? Description { get; set; }
    public DiscountType Type { get; set; }
    public decimal Value { get; set; }
    public decimal? MinimumAmount { get; set; }
    public decimal? MaxDiscountAmount { get; set; }
    /// <summary>
    /// A null MaxUses means no limit is stored; CurrentUses starts at 0 and is kept beside it.
    /// </summary>
    public int? MaxUses { get; set; }
    public int CurrentUses { get; set; }
    /// <summary>
    /// Both window dates are nullable, so either end of the window can be open.
    /// </summary>
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public string? ApplicableCategory { get; set; }
    /// <summary>
    /// Set when the discount is for one patient only.
    /// </summary>
    public Guid? PatientId { get; set; }
    /// <summary>
    /// IsActive starts true.
    /// </summary>
    public bool IsActive { get; set; } = true;

    public virtual Patient? Patient { get; set; }
}
