using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Active subscription for a tenant
/// </summary>
public class TenantSubscription : BaseEntity
{
    public Guid ClinicTenantId { get; set; }
    /// <summary>
    /// null! only quiets the compiler; the property holds null until EF Core loads or attaches the
    /// tenant.
    /// </summary>
    public Tenant Tenant { get; set; } = null!;
    
    public Guid SubscriptionPlanId { get; set; }
    public SubscriptionPlan SubscriptionPlan { get; set; } = null!;
    
    /// <summary>
    /// No default, so a new subscription takes the enum's zero member.
    /// </summary>
    public SubscriptionStatus Status { get; set; }
    
    /// <summary>
    /// Stripe Customer ID
    /// </summary>
    [MaxLength(100)]
    public string? StripeCustomerId { get; set; }
    
    /// <summary>
    /// Stripe Subscription ID
    /// </summary>
    [MaxLength(100)]
    public string? StripeSubscriptionId { get; set; }
    
    public DateTime? TrialEndsAt { get; set; }
    
    /// <summary>
    /// With CancelAtPeriodEnd set, the subscription ends at this point instead of renewing.
    /// </summary>
    public DateTime? CurrentPeriodEnd { get; set; }
    
    public DateTime? CanceledAt { get; set; }
    
    /// <summary>
    /// Which billing cadence the active Stripe subscription is on.
    /// </summary>
    public SubscriptionBillingInterval? BillingInterval { get; set; }
    
    /// <summary>
    /// Soft-cancel flag mirrored from Stripe's cancel_at_period_end
    /// </summary>
    public bool CancelAtPeriodEnd { get; set; }
    
    /// <summary>
    /// Stamped when status flips to PastDue — marks the start of the grace period.
    /// </summary>
    public DateTime? PastDueSince { get; set; }

    /// <summary>
    /// When the pre-renewal reminder email was sent, so the tenant owner
    /// isn't notified a second time.
    /// </summary>
    public DateTime? RenewalReminderSentAt { get; set; }
    
    [MaxLength(1000)]
    public string? Notes { get; set; }
    
    /// <summary>
    /// Starts empty so invoices can be added without a null check.
    /// </summary>
    public virtual ICollection<SubscriptionInvoice> Invoices { get; set; } = new List<SubscriptionInvoice>();
}

/// <summary>
/// Invoice for a subscription billing event
/// </summary>
public class SubscriptionInvoice : BaseEntity
{
    public Guid TenantSubscriptionId { get; set; }
    public TenantSubscription TenantSubscription { get; set; } = null!;
    
    public BillingProvider Provider { get; set; }
    
    /// <summary>
    /// Stripe Invoice ID
    /// </summary>
    [Required, MaxLength(100)]
    public string StripeInvoiceId { get; set; } = string.Empty;
    
    /// <summary>
    /// Stored on the invoice itself, so it can differ from the subscription's current plan.
    /// </summary>
    public Guid? SubscriptionPlanId { get; set; }
    
    public SubscriptionBillingInterval? BillingInterval { get; set; }
    
    [MaxLength(100)]
    public string? ProviderTransactionId { get; set; }
    
    /// <summary>
    /// AmountDue minus AmountPaid is the open balance, e.g. 49.00 due and 20.00 paid leaves 29.00.
    /// </summary>
    public decimal AmountDue { get; set; }
    
    public decimal AmountPaid { get; set; }
    
    /// <summary>
    /// Lowercase three-letter code, matching Stripe's currency form.
    /// </summary>
    [MaxLength(3)]
    public string Currency { get; set; } = "usd";
    
    public SubscriptionInvoiceStatus Status { get; set; }
    
    /// <summary>
    /// The billed period, kept apart from the subscription's CurrentPeriodEnd.
    /// </summary>
    public DateTime PeriodStart { get; set; }
    
    public DateTime PeriodEnd { get; set; }
    
    public DateTime? PaidAt { get; set; }
    
    [MaxLength(500)]
    public string? InvoicePdfUrl { get; set; }
    
    [MaxLength(500)]
    public string? HostedInvoiceUrl { get; set; }
}
