/*
 * Holds subscription plans and the invoices billed against them. A plan carries monthly and annual
 * prices in one currency, optional user and patient limits, Stripe price ids for each interval,
 * and the modules it enables. An invoice records its billing provider, amounts due and paid,
 * status, period and document links.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class SubscriptionPlanDto
{
    public Guid Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public decimal MonthlyPrice { get; set; }
    public decimal AnnualPrice { get; set; }
    public string Currency { get; set; } = string.Empty;
    /// <summary>
    /// Both limits are nullable, so a plan may carry no value for either.
    /// </summary>
    public int? MaxUsers { get; set; }
    public int? MaxPatients { get; set; }
    public string? StripePriceIdMonthly { get; set; }
    public string? StripePriceIdAnnual { get; set; }
    public bool IsActive { get; set; }
    public int SortOrder { get; set; }
    /// <summary>
    /// Nullable array, so it can be null, unlike the list properties that other DTOs start as
    /// empty.
    /// </summary>
    public string[]? EnabledModules { get; set; }
}

public class SubscriptionInvoiceDto
{
    public Guid Id { get; set; }
    public BillingProvider Provider { get; set; }
    /// <summary>
    /// Non-null and starting empty, whatever Provider holds.
    /// </summary>
    public string StripeInvoiceId { get; set; } = string.Empty;
    /// <summary>
    /// The plan link and BillingInterval are nullable, so an invoice can exist without either.
    /// </summary>
    public Guid? SubscriptionPlanId { get; set; }
    public SubscriptionBillingInterval? BillingInterval { get; set; }
    public decimal AmountDue { get; set; }
    /// <summary>
    /// Kept separate from AmountDue, so a partly paid invoice shows both figures.
    /// </summary>
    public decimal AmountPaid { get; set; }
    public string Currency { get; set; } = string.Empty;
    public SubscriptionInvoiceStatus Status { get; set; }
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    public DateTime? PaidAt { get; set; }
    public string? InvoicePdfUrl { get; set; }
    public string? HostedInvoiceUrl { get; set; }
}
