namespace ValmeRex.Data.Models;

public enum WhatsAppMessageSource { Api, PlatformApi, Cloud, Webhook, BusinessApp, AppEcho, CoexistenceEcho, History }
