namespace ValmeRex.Data.Models;

/// <summary>
/// A raw webhook change from Meta, stored on receipt and processed later with retries.
/// </summary>
public class WhatsAppWebhookEvent : BaseEntity
{
    public string Field { get; set; } = string.Empty;
    public string? PhoneNumberId { get; set; }
    public string? BusinessAccountId { get; set; }
    public string PayloadJson { get; set; } = string.Empty;
    public DateTime ReceivedAt { get; set; }
    public DateTime? ProcessedAt { get; set; }
    public int Attempts { get; set; }
    public string? Error { get; set; }
}
