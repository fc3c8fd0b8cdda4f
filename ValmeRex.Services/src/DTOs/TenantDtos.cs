using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Services.DTOs;

/// <summary>
/// A clinic as a signed-in user sees it, with the subscription access decision applied.
/// </summary>
public class TenantDto
{
    public Guid Id { get; set; }
    public string Key { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public bool IsActive { get; set; }
    public bool IsAdministrator { get; set; }

    public bool IsSubscriptionEligible { get; set; }
    /// <summary>True until an eligible clinic's administrator finishes setup.</summary>
    public bool RequiresSetup { get; set; }
    public DateTime? SubscriptionAccessExpiresAt { get; set; }
    /// <summary>Why access is refused, or the setup prompt; null when access is allowed.</summary>
    public string? AccessMessage { get; set; }
}

/// <summary>The clinic choice page's create form; the lengths are those of the Tenant columns.</summary>
public class TenantCreateDto
{
    /// <summary>Trimmed and lower-cased before use.</summary>
    [Required, MaxLength(100)]
    public string Key { get; set; } = string.Empty;
    [Required, MaxLength(200)]
    public string Name { get; set; } = string.Empty;
    [MaxLength(500)]
    public string? Description { get; set; }
}

/// <summary>The clinic details form; the lengths are those of the Tenant columns.</summary>
public class TenantUpdateDto
{
    [Required, MaxLength(200)]
    public string Name { get; set; } = string.Empty;
    [MaxLength(500)]
    public string? Description { get; set; }
}

/// <summary>
/// A point-in-time access decision for a clinic. Past-due keeps access through a grace window;
/// AccessExpiresAt is when the current access ends, if it ends.
/// </summary>
public class TenantAccessStatusDto
{
    public bool IsEligible { get; set; }
    public bool IsBlocked { get; set; }
    public bool RequiresSetup { get; set; }
    public DateTime? AccessExpiresAt { get; set; }
    public string? Reason { get; set; }
}

public class TenantSubscriptionDto
{
    public Guid Id { get; set; }
    public Guid ClinicTenantId { get; set; }
    public Guid SubscriptionPlanId { get; set; }
    public string? SubscriptionPlanName { get; set; }
    public ValmeRex.Data.Models.SubscriptionStatus Status { get; set; }
    public string? StripeCustomerId { get; set; }
    public string? StripeSubscriptionId { get; set; }
    public DateTime? TrialEndsAt { get; set; }
    public DateTime? CurrentPeriodEnd { get; set; }
    public DateTime? CanceledAt { get; set; }
    public string? Notes { get; set; }
}

public class TenantAddOnDto
{
    public Guid Id { get; set; }
    public Guid ClinicTenantId { get; set; }
    public Guid AddOnProductId { get; set; }
    public string AddOnCode { get; set; } = string.Empty;
    public string AddOnName { get; set; } = string.Empty;
    /// <summary>AddOnStatus member name.</summary>
    public string Status { get; set; } = string.Empty;
    /// <summary>AddOnSource member name.</summary>
    public string Source { get; set; } = string.Empty;
    public DateTime StartedAt { get; set; }
    public DateTime? CurrentPeriodEnd { get; set; }
    public DateTime? CanceledAt { get; set; }
    public DateTime? PastDueSince { get; set; }
    public string? Notes { get; set; }
    public bool IsActive { get; set; }
}
