/*
 * Holds the account and phone number ids, the onboarding method, the status and connect details,
 * plus profile and health fields such as quality rating, messaging tier and the last error.
 */
namespace ValmeRex.Data.Models;

/// <summary>
/// The clinic's connected WhatsApp Business number. The access token is stored protected.
/// </summary>
public class WhatsAppAccount : BaseEntity
{
    public string BusinessAccountId { get; set; } = string.Empty;
    public string PhoneNumberId { get; set; } = string.Empty;
    public string AccessTokenProtected { get; set; } = string.Empty;
    public WhatsAppOnboardingMethod OnboardingMethod { get; set; }
    /// <summary>
    /// IsCoexistence is a flag kept apart from OnboardingMethod, which also has its own Coexistence
    /// value.
    /// </summary>
    public bool IsCoexistence { get; set; }
    public WhatsAppAccountStatus Status { get; set; }
    public DateTime ConnectedAt { get; set; }
    public Guid? ConnectedByUserId { get; set; }
    public DateTime? LastStatusCheckAt { get; set; }

    public string? DisplayPhoneNumber { get; set; }
    public string? VerifiedName { get; set; }
    public string? QualityRating { get; set; }
    public string? MessagingLimitTier { get; set; }
    public DateTime? LastAppActivityAt { get; set; }
    public DateTime? PaymentIssueAt { get; set; }
    public string? LastErrorCode { get; set; }
    public string? LastError { get; set; }
}
