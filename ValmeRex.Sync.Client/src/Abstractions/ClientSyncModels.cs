/*
 * Holds the value records for client sync: a server profile whose endpoint URLs are checked, a
 * tenant and device context, the shapes of local mutations and server records, and a status
 * snapshot. Each Validate method throws InvalidOperationException at the first rule that fails and
 * returns nothing on success.
 */
namespace ValmeRex.Sync.Client.Abstractions;

/// <summary>
/// Immutable sync profile. API calls go under BaseUri; WebBaseUri falls back
/// to BaseUri when it is not set.
/// </summary>
public sealed record ServerProfile(string Id, Uri BaseUri, Uri? WebBaseUri = null)
{
    public Uri ApiBaseUri => new(BaseUri, "api/");
    public Uri TrustedWebBaseUri => WebBaseUri ?? BaseUri;

    /// <summary>
    /// Checks the ID first, then the API URL; the Web URL is checked only when it is set, since
    /// otherwise BaseUri stands in for it.
    /// </summary>
    public void Validate(bool allowInsecureLoopback)
    {
        if (string.IsNullOrWhiteSpace(Id))
            throw new InvalidOperationException("The server profile must have a stable ID.");

        ValidateEndpoint(BaseUri, "API", allowInsecureLoopback);
        if (WebBaseUri is not null)
            ValidateEndpoint(WebBaseUri, "Web", allowInsecureLoopback);
    }

    private static void ValidateEndpoint(
        Uri uri,
        string endpointName,
        bool allowInsecureLoopback)
    {
        if (!uri.IsAbsoluteUri)
            throw new InvalidOperationException($"The server profile {endpointName} URL must be absolute.");
        if (!string.IsNullOrEmpty(uri.UserInfo))
            throw new InvalidOperationException($"The server profile {endpointName} URL cannot contain credentials.");
        if (!string.IsNullOrEmpty(uri.Query) || !string.IsNullOrEmpty(uri.Fragment))
            throw new InvalidOperationException(
                $"The server profile {endpointName} URL cannot contain a query or fragment.");

        var isLoopback = string.Equals(
            uri.Host,
            "localhost",
            StringComparison.OrdinalIgnoreCase);
        var isHttps = string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
        var isExplicitLocalHttp = allowInsecureLoopback
            && isLoopback
            && string.Equals(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase);
        // HTTPS always passes; plain HTTP passes only with the flag set and a localhost host; any
        // other scheme is rejected.
        if (!isHttps && !isExplicitLocalHttp)
            throw new InvalidOperationException(
                $"The server profile {endpointName} URL requires HTTPS except for an explicitly enabled localhost development profile.");
    }
}

/// <summary>
/// Explicit tenant/device boundary.
/// </summary>
public sealed record ClientSyncContext(Guid TenantId, string DeviceId)
{
    public void Validate()
    {
        // Guid.Empty counts as no tenant selected.
        if (TenantId == Guid.Empty)
            throw new InvalidOperationException("A selected tenant is required for sync.");
        if (string.IsNullOrWhiteSpace(DeviceId))
            throw new InvalidOperationException("A stable device ID is required for sync.");
    }
}

public sealed record LocalSyncMutation(
    string EntityType,
    Guid EntityId,
    LocalSyncOperation Operation,
    int BaseVersion,
    System.Text.Json.JsonElement Payload);

/// <summary>
/// Cursor is a long, the same type as ClientSyncStatus.Cursor; ForceApply is false unless a caller
/// sets it.
/// </summary>
public sealed record ServerSyncRecord(
    long Cursor,
    string EntityType,
    Guid EntityId,
    LocalSyncOperation Operation,
    int Version,
    System.Text.Json.JsonElement Payload,
    bool ForceApply = false);

public sealed record ClientSyncStatus(
    bool IsRunning,
    bool IsOnline,
    ClientSyncPhase Phase,
    double? Progress,
    long Cursor,
    int PendingChanges,
    int Conflicts,
    DateTimeOffset? LastSuccessAt,
    string? LastError);
