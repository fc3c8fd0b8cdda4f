using System.Text.Json.Nodes;
using ValmeRex.Services.WhatsApp;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Facebook Cloud API client for the WhatsApp Business Platform. The only
/// component in ValmeRex that knows the Graph API URL, request shapes,
/// version, and event payload structure.
/// </summary>
/// <remarks>
/// Credentials are passed explicitly on every call rather than held as
/// singleton state — the client serves any number of distinct clinic
/// tenants. Nothing here reads from <see cref="Microsoft.Extensions.Configuration.IConfiguration"/>;
/// the base URL and API version come from <see cref="WhatsAppCloudApiOptions"/>.
/// </remarks>
public interface IWhatsAppClient
{
    /// <summary>
    /// Every call takes WhatsAppAccess explicitly, so one client instance can serve many clinics
    /// without holding their credentials.
    /// </summary>
    Task<WhatsAppApiResult<string>> SendMessageAsync(WhatsAppAccess access, JsonObject payload, CancellationToken cancellationToken = default);
    Task<WhatsAppApiResult<bool>> MarkReadAsync(WhatsAppAccess access, string messageId, CancellationToken cancellationToken = default);
    Task<WhatsAppApiResult<WhatsAppPhoneNumberInfo>> GetPhoneNumberAsync(WhatsAppAccess access, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns every remote template as a read-only list; SyncTemplatesAsync matches local
    /// templates to these by name.
    /// </summary>
    Task<WhatsAppApiResult<IReadOnlyList<WhatsAppRemoteTemplate>>> ListTemplatesAsync(WhatsAppAccess access, CancellationToken cancellationToken = default);
    Task<WhatsAppApiResult<WhatsAppRemoteTemplate>> CreateTemplateAsync(WhatsAppAccess access, JsonObject template, CancellationToken cancellationToken = default);
    /// <summary>
    /// Media is fetched by id with the same per-call access and comes back as WhatsAppMediaContent.
    /// </summary>
    Task<WhatsAppApiResult<WhatsAppMediaContent>> DownloadMediaAsync(WhatsAppAccess access, string mediaId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Exchanges an Embedded Signup authorization code for an access token.
    /// Returns only the access token — the token itself never appears in an
    /// ValmeRex log or stored outside encryption.
    /// </summary>
    Task<WhatsAppApiResult<string>> ExchangeCodeAsync(string code, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike ExchangeCodeAsync, these setup calls need a WhatsAppAccess, so they can only run once
    /// a token is available.
    /// </summary>
    Task<WhatsAppApiResult<bool>> SubscribeAppAsync(WhatsAppAccess access, CancellationToken cancellationToken = default);
    Task<WhatsAppApiResult<bool>> RegisterPhoneNumberAsync(WhatsAppAccess access, string pin, CancellationToken cancellationToken = default);
    Task<WhatsAppApiResult<bool>> RequestAppDataSyncAsync(WhatsAppAccess access, string syncType, CancellationToken cancellationToken = default);
}
