using System;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// A single tenant's (clinic's) access to a single AddOnProduct.
/// </summary>
public class TenantAddOn : BaseEntity
{
    /// <summary>
    /// FK to the owning clinic tenant.
    /// </summary>
    public Guid ClinicTenantId { get; set; }

    /// <summary>
    /// Navigation property to the owning clinic.
    /// </summary>
    public Tenant? Tenant { get; set; }

    /// <summary>
    /// Required link to the catalog row; the navigation below may be left unloaded.
    /// </summary>
    public Guid AddOnProductId { get; set; }

    /// <summary>
    /// Navigation property to the catalog row this grant points at.
    /// </summary>
    public AddOnProduct? AddOnProduct { get; set; }

    /// <summary>
    /// Defaults to Active, so a new grant is live from creation unless set otherwise.
    /// </summary>
    public AddOnStatus Status { get; set; } = AddOnStatus.Active;

    /// <summary>
    /// No default, so new grants take the enum's zero member.
    /// </summary>
    public AddOnSource Source { get; set; }

    /// <summary>
    /// Both Stripe ids are nullable, e.g. for a grant made outside Stripe.
    /// </summary>
    [MaxLength(100)]
    public string? StripeCustomerId { get; set; }

    [MaxLength(100)]
    public string? StripeSubscriptionId { get; set; }

    public DateTime StartedAt { get; set; } = DateTime.UtcNow;

    public DateTime? CurrentPeriodEnd { get; set; }

    public DateTime? CanceledAt { get; set; }

    /// <summary>
    /// Stamped on the Active→PastDue transition (mirrors
    /// TenantSubscription.PastDueSince).
    /// </summary>
    public DateTime? PastDueSince { get; set; }

    [MaxLength(1000)]
    public string? Notes { get; set; }
}
