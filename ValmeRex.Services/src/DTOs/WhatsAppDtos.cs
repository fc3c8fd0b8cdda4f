/*
 * Plain data carriers for the clinic's WhatsApp feature, with no behaviour beyond their initial
 * values. A status object nests the connected account and the clinic settings. Separate request
 * shapes carry the embedded-signup result, the manual connection and the chat-link request, while
 * the conversation, message, template and usage types carry what lists and reports show. Non-null
 * strings and lists start empty, so a fresh instance never holds null there, and optional values
 * are nullable. Several enum values travel as member-name strings, whereas the consent mode keeps
 * its WhatsAppConsentMode type from the data models.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

/// <summary>
/// The clinic's WhatsApp set-up as the settings page shows it.
/// </summary>
public class WhatsAppStatusDto
{
    public bool AddOnActive { get; set; }
    public string? CountryCode { get; set; }
    public bool CountryAllowed { get; set; }
    public bool PlatformConfigured { get; set; }
    public bool EmbeddedSignupAvailable { get; set; }
    /// <summary>
    /// Nullable, so readers must handle a status without an account; IsConnected is a separate flag
    /// set by whoever builds the DTO, not computed from Account here.
    /// </summary>
    public WhatsAppAccountDto? Account { get; set; }
    public bool IsConnected { get; set; }
    public int PendingCount { get; set; }
    public int RecentFailureCount { get; set; }
    public int OptedInPatientCount { get; set; }
    /// <summary>
    /// Initialised to a new WhatsAppSettingsDto, so a status whose settings were never assigned
    /// still carries the default settings rather than null.
    /// </summary>
    public WhatsAppSettingsDto Settings { get; set; } = new();
}

public class WhatsAppAccountDto
{
    public Guid Id { get; set; }
    /// <summary>
    /// Defaults to empty rather than null, as does PhoneNumberId, so an unassigned id reaches a
    /// caller as an empty string.
    /// </summary>
    public string BusinessAccountId { get; set; } = string.Empty;
    public string PhoneNumberId { get; set; } = string.Empty;
    public string? DisplayPhoneNumber { get; set; }
    public string? VerifiedName { get; set; }
    /// <summary>WhatsAppOnboardingMethod member name.</summary>
    public string OnboardingMethod { get; set; } = string.Empty;
    public bool IsCoexistence { get; set; }
    /// <summary>WhatsAppAccountStatus member name.</summary>
    public string Status { get; set; } = string.Empty;
    public string? QualityRating { get; set; }
    public string? MessagingLimitTier { get; set; }
    public DateTime ConnectedAt { get; set; }
    public DateTime? LastStatusCheckAt { get; set; }
    public DateTime? LastAppActivityAt { get; set; }
    public DateTime? PaymentIssueAt { get; set; }
    public string? LastErrorCode { get; set; }
    public string? LastError { get; set; }
}

/// <summary>
/// Clinic-wide WhatsApp settings; a new instance holds the defaults used for unset keys.
/// </summary>
public class WhatsAppSettingsDto
{
    /// <summary>
    /// These defaults turn on confirmations, reminders, cancellations and staff alerts, and leave
    /// media saving off.
    /// </summary>
    public bool SendConfirmations { get; set; } = true;
    public bool SendReminders { get; set; } = true;
    /// <summary>
    /// A first reminder 24 hours before by default; the second reminder below defaults to 0, so by
    /// default only one reminder is configured.
    /// </summary>
    public int ReminderHoursBefore { get; set; } = 24;
    /// <summary>0 means no second reminder.</summary>
    public int SecondReminderHoursBefore { get; set; }
    public bool SendCancellations { get; set; } = true;
    public WhatsAppConsentMode ConsentMode { get; set; } = WhatsAppConsentMode.ExplicitOptIn;
    public bool NotifyStaffOnInbound { get; set; } = true;
    public bool SaveMediaToDocuments { get; set; }
}

/// <summary>
/// The code and ids returned by Meta's embedded signup popup.
/// </summary>
public class WhatsAppEmbeddedSignupDto
{
    /// <summary>
    /// Every member except IsCoexistence and Pin defaults to empty, so a value the client leaves
    /// out reaches the service as an empty string, not null.
    /// </summary>
    public string Code { get; set; } = string.Empty;
    public string BusinessAccountId { get; set; } = string.Empty;
    public string PhoneNumberId { get; set; } = string.Empty;
    public bool IsCoexistence { get; set; }
    /// <summary>The two-step verification PIN to register the number with.</summary>
    public string? Pin { get; set; }
}

public class WhatsAppEmbeddedSignupConfigDto
{
    public string AppId { get; set; } = string.Empty;
    public string ConfigurationId { get; set; } = string.Empty;
    public string GraphApiVersion { get; set; } = string.Empty;
}

/// <summary>
/// A number connected by hand with a system-user access token.
/// </summary>
public class WhatsAppManualConnectDto
{
    /// <summary>
    /// Unlike the embedded-signup shape, every string here is nullable, so a handler must expect
    /// null in each of them.
    /// </summary>
    public string? BusinessAccountId { get; set; }
    public string? PhoneNumberId { get; set; }
    public string? AccessToken { get; set; }
    public bool IsMigration { get; set; }
}

public class WhatsAppConversationDto
{
    public Guid ContactId { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public string? PhoneNumber { get; set; }
    public Guid? PatientId { get; set; }
    public string? PatientName { get; set; }
    public DateTime? LastMessageAt { get; set; }
    public string? LastMessagePreview { get; set; }
    public int UnreadCount { get; set; }
    /// <summary>True while the 24-hour customer service window is open.</summary>
    public bool WindowOpen { get; set; }
    public bool OptedOut { get; set; }
}

public class WhatsAppConversationDetailDto
{
    public WhatsAppContactDto Contact { get; set; } = new();
    public List<WhatsAppMessageDto> Messages { get; set; } = new();
    /// <summary>
    /// Nullable and carried next to CanSendText; this type holds no rule linking the two, so
    /// whoever fills it sets both.
    /// </summary>
    public DateTime? WindowClosesAt { get; set; }
    public bool CanSendText { get; set; }
}

public class WhatsAppContactDto
{
    public Guid Id { get; set; }
    public string? PhoneNumber { get; set; }
    public string? BusinessScopedUserId { get; set; }
    public string? ProfileName { get; set; }
    public string? Username { get; set; }
    public Guid? PatientId { get; set; }
    public string? PatientName { get; set; }
    public DateTime? OptedInAt { get; set; }
    public string? OptInSource { get; set; }
    public DateTime? OptedOutAt { get; set; }
    public DateTime? LastInboundAt { get; set; }
}

public class WhatsAppMessageDto
{
    public Guid Id { get; set; }
    public bool IsInbound { get; set; }
    /// <summary>WhatsAppMessageSource member name.</summary>
    public string Source { get; set; } = string.Empty;
    /// <summary>WhatsAppMessageKind member name.</summary>
    public string Kind { get; set; } = string.Empty;
    public string? Body { get; set; }
    public string? TemplateName { get; set; }
    /// <summary>
    /// HasMedia is a flag separate from the media name, the media type and DocumentId, each of
    /// which is nullable on its own.
    /// </summary>
    public bool HasMedia { get; set; }
    public string? MediaFileName { get; set; }
    public string? MediaMimeType { get; set; }
    public Guid? DocumentId { get; set; }
    public string Status { get; set; } = string.Empty;
    public DateTime Timestamp { get; set; }
    public DateTime? DeliveredAt { get; set; }
    public DateTime? ReadAt { get; set; }
    public string? ErrorMessage { get; set; }
    public string? SentByUserName { get; set; }
}

public class WhatsAppTemplateDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string? Language { get; set; }
    public string Body { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    public bool IsDefault { get; set; }
    public string? ProviderTemplateName { get; set; }
    public string? ProviderStatus { get; set; }
    public string? ProviderCategory { get; set; }
    public string? ProviderStatusReason { get; set; }
    public DateTime? ProviderSyncedAt { get; set; }
    /// <summary>
    /// Starts empty, so a template with no placeholders serialises as an empty list rather than
    /// null.
    /// </summary>
    public List<string> Placeholders { get; set; } = new();
    public bool IsApproved { get; set; }
}

/// <summary>
/// Message counts of a half-open period [From, To), with costed rows per pricing category.
/// </summary>
public class WhatsAppUsageDto
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public int Received { get; set; }
    public int SentFromApp { get; set; }
    /// <summary>
    /// Starts empty, so a period with no rows serialises as an empty list rather than null.
    /// </summary>
    public List<WhatsAppUsageRowDto> Rows { get; set; } = new();
    /// <summary>Null when a row with billable messages has no rate.</summary>
    public decimal? EstimatedTotal { get; set; }
}

public class WhatsAppUsageRowDto
{
    public string Category { get; set; } = string.Empty;
    public int Sent { get; set; }
    public int Delivered { get; set; }
    public int Read { get; set; }
    public int Failed { get; set; }
    public int Billable { get; set; }
    /// <summary>
    /// Nullable per row, as EstimatedTotal is for the whole period; that total's own comment ties a
    /// null total to a billable row without a rate.
    /// </summary>
    public decimal? EstimatedCost { get; set; }
}

/// <summary>
/// A wa.me link that opens a chat with the patient, prefilled with a message.
/// </summary>
public class WhatsAppChatLinkDto
{
    public string Url { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    /// <summary>
    /// Optional, whereas Url and PhoneNumber default to empty strings.
    /// </summary>
    public string? Message { get; set; }
}

public class WhatsAppChatLinkRequestDto
{
    public Guid PatientId { get; set; }
    /// <summary>
    /// Nullable, so a link can be requested for a patient without tying it to a booking.
    /// </summary>
    public Guid? BookingId { get; set; }
    /// <summary>The template category that picks the prefilled message.</summary>
    public string Category { get; set; } = string.Empty;
    /// <summary>Null uses the clinic's language.</summary>
    public string? Language { get; set; }
}
