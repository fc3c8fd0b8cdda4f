namespace ValmeRex.Data.Models;

// The last three are other names for the first three; 2 and 5 keep the values already stored.
public enum WhatsAppMessageSource { Api, Cloud = 2, AppEcho = 5, CoexistenceEcho, History, PlatformApi = Api, Webhook = Cloud, BusinessApp = AppEcho }
