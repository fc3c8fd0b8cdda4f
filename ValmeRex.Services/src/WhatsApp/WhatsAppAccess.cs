namespace ValmeRex.Services.WhatsApp;

/// <summary>The resolved Meta side of a clinic's connection — used to call the Cloud API, never shown to staff.</summary>
public sealed record WhatsAppAccess(string AccessToken, string PhoneNumberId, string BusinessAccountId);
