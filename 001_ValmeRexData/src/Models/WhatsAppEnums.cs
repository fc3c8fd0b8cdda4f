namespace ValmeRex.Data.Models;

public enum WhatsAppAccountStatus { Active, Restricted, Error, Disconnected, Connected = Active }

public enum WhatsAppOnboardingMethod { EmbeddedSignup, Coexistence, Migration, Manual }

/// <summary>
/// Received and Sent are the names the usage report reads for Inbound and Outbound.
/// </summary>
public enum WhatsAppMessageDirection { Inbound, Outbound, Received = Inbound, Sent = Outbound }

/// <summary>
/// Where a message came from: the Cloud API webhook, the platform's own API sends, the history
/// import, or the echoes of messages typed in the WhatsApp Business app.
/// Cloud, PlatformApi and AppEcho are other names for Webhook, Api and BusinessApp.
/// </summary>
public enum WhatsAppMessageSource
{
    Webhook,
    Api,
    History,
    BusinessApp,
    CoexistenceEcho,
    Cloud = Webhook,
    PlatformApi = Api,
    AppEcho = BusinessApp
}

public enum WhatsAppMessageKind
{
    Text,
    Image,
    Video,
    Audio,
    Document,
    Sticker,
    Location,
    Contacts,
    Interactive,
    Button,
    Reaction,
    Template,
    Unsupported
}

public enum WhatsAppMessageStatus { Pending }

public enum WhatsAppConsentMode { ExplicitOptIn, ImpliedOptIn, ImpliedUnlessOptedOut = ImpliedOptIn }
