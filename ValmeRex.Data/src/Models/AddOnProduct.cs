using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ValmeRex.Data.Models;

/// <summary>
/// Seedable code for the WhatsApp add-on product row.
/// </summary>
public static class AddOnCodes
{
    /// <summary>
    /// Matched against AddOnProduct.Code; the seeded row must use the same value.
    /// </summary>
    public const string WhatsApp = "whatsapp";

    /// <summary>
    /// Stable GUID so seed data can reference the add-on product without
    /// having to look it up by code.
    /// </summary>
    public static readonly Guid WhatsAppProductId = new("5f7d0a51-2b8e-4c71-9a3e-6d1c0b8e4a01");
}

/// <summary>
/// An offering a tenant can subscribe to independently of their base
/// SubscriptionPlan.
/// </summary>
public class AddOnProduct : BaseEntity
{
    /// <summary>
    /// Stable slug ("whatsapp", ...). Never matched against the display Name,
    /// which is free to change.
    /// </summary>
    [Required, MaxLength(50)]
    public string Code { get; set; } = string.Empty;

    [Required, MaxLength(100)]
    public string Name { get; set; } = string.Empty;

    [MaxLength(500)]
    public string? Description { get; set; }

    /// <summary>
    /// Stored per period in Currency; AnnualPrice is not derived from it, so 10 a month need not
    /// mean 120 a year.
    /// </summary>
    public decimal MonthlyPrice { get; set; }

    public decimal AnnualPrice { get; set; }

    /// <summary>
    /// Lowercase three-letter currency code, the form Stripe uses.
    /// </summary>
    [MaxLength(3)]
    public string Currency { get; set; } = "usd";

    /// <summary>
    /// JSON array of module code strings unlocked when this add-on is active
    /// on a tenant. Default "[]" so callers never deal with a null column.
    /// </summary>
    [Column(TypeName = "text")]
    public string ModulesJson { get; set; } = "[]";

    /// <summary>
    /// Catalog-level "sellable" toggle.
    /// </summary>
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Stripe Price IDs (monthly / annual) used when subscribing to this add-on.
    /// </summary>
    [MaxLength(100)]
    public string? StripePriceIdMonthly { get; set; }

    [MaxLength(100)]
    public string? StripePriceIdAnnual { get; set; }
}
