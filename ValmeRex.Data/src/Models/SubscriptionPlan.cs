using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ValmeRex.Data.Models;

/// <summary>
/// Subscription plan definition for SaaS billing
/// </summary>
public class SubscriptionPlan : BaseEntity
{
    [Required]
    [MaxLength(50)]
    public string Code { get; set; } = string.Empty;
    
    [Required]
    [MaxLength(100)]
    public string Name { get; set; } = string.Empty;
    
    [MaxLength(500)]
    public string? Description { get; set; }
    
    /// <summary>
    /// Stored apart from AnnualPrice, e.g. 50 monthly and 500 annual.
    /// </summary>
    public decimal MonthlyPrice { get; set; }
    
    public decimal AnnualPrice { get; set; }
    
    /// <summary>
    /// Lowercase three-letter code, matching Stripe's currency form.
    /// </summary>
    [MaxLength(3)]
    public string Currency { get; set; } = "usd";
    
    /// <summary>
    /// Nullable, so an unset cap is kept distinct from a cap of zero.
    /// </summary>
    public int? MaxUsers { get; set; }
    
    public int? MaxPatients { get; set; }
    
    public bool IsActive { get; set; } = true;
    
    /// <summary>
    /// Stripe Price ID for monthly billing
    /// </summary>
    [MaxLength(100)]
    public string? StripePriceIdMonthly { get; set; }
    
    /// <summary>
    /// Stripe Price ID for annual billing
    /// </summary>
    [MaxLength(100)]
    public string? StripePriceIdAnnual { get; set; }
    
    /// <summary>
    /// Display order on pricing page
    /// </summary>
    public int SortOrder { get; set; } = 0;

    /// <summary>
    /// JSON array of module codes enabled for this plan
    /// </summary>
    [Column(TypeName = "text")]
    public string? EnabledModulesJson { get; set; }
}
