namespace ValmeRex.Services.Messaging;

/// <summary>
/// Bound from the "Sms" section. AddSmsGateway reads Provider straight from that section to pick
/// the sender. SmsOutbox treats a negative MonthlyLimitPerClinic like 0.
/// </summary>
public sealed class SmsOptions
{
    public const string SectionName = "Sms";

    /// <summary>
    /// Which gateway sends the messages: "Fake" (the default),
    /// "Log" (written to the log), "Infobip", "Twilio" or "Http".
    /// </summary>
    public string Provider { get; set; } = "Fake";

    /// <summary>
    /// Alphanumeric sender id / from-number the gateways send from. Twilio can
    /// use its Messaging Service instead (see its section below).
    /// </summary>
    public string Sender { get; set; } = string.Empty;

    /// <summary>
    /// Maximum SMS parts sent per clinic per calendar month; 0 disables the cap.
    /// Only parts the provider accepted (sent, delivered or read) count; failed
    /// sends do not. Due rows that would exceed the cap are marked Failed with a
    /// clear reason instead of being sent.
    /// </summary>
    public int MonthlyLimitPerClinic { get; set; } = 500;

    /// <summary>
    /// Each provider's settings live in their own subsection, e.g. Sms:Twilio:AccountSid.
    /// </summary>
    public InfobipSmsOptions Infobip { get; set; } = new();

    public TwilioSmsOptions Twilio { get; set; } = new();

    public HttpSmsOptions Http { get; set; } = new();
}
