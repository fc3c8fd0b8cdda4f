namespace ValmeRex.Services.WhatsApp;

/// <summary>
/// One change from Meta's own <c>entry[].changes[]</c> shape: which subscribed field it is for,
/// the business account and phone-number ids from the change's metadata, and the raw
/// <c>value</c> object kept as JSON rather than modelled field-by-field.
/// </summary>
public sealed record WhatsAppWebhookChange(
    string Field,
    string? BusinessAccountId,
    string? PhoneNumberId,
    string ValueJson);
