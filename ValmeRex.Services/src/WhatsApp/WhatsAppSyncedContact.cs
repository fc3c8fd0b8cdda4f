namespace ValmeRex.Services.WhatsApp;

/// <summary>
/// One contact as the server committed it to the tenant's database: the normalized phone number,
/// the resolved display name and the action taken for it.
/// </summary>
public sealed record WhatsAppSyncedContact(string PhoneNumber, string FullName, string Action);
