using System.Security.Cryptography;
using System.Text.Json;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.DataProtection;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Seals snapshot continuation tokens with ASP.NET Data Protection: the client gets an opaque,
/// authenticated string, and any change to it makes TryUnprotect fail. Expiry and the tenant and
/// device checks are left to the caller, which reads them from the token.
/// </summary>
public sealed class DataProtectionSyncSnapshotTokenProtector : ISyncSnapshotTokenProtector
{
    private const string Purpose = "ValmeRex.Sync.V2.SnapshotToken";
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly IDataProtector _protector;

    public DataProtectionSyncSnapshotTokenProtector(IDataProtectionProvider provider)
    {
        _protector = provider.CreateProtector(Purpose);
    }

    public string Protect(SyncSnapshotToken token)
        => _protector.Protect(JsonSerializer.Serialize(token, JsonOptions));

    public bool TryUnprotect(string protectedToken, out SyncSnapshotToken? token)
    {
        token = null;
        if (string.IsNullOrWhiteSpace(protectedToken))
            return false;
        try
        {
            token = JsonSerializer.Deserialize<SyncSnapshotToken>(_protector.Unprotect(protectedToken), JsonOptions);
            return token is not null;
        }
        catch (Exception exception) when (exception is CryptographicException or FormatException or JsonException)
        {
            // A forged, altered, truncated or foreign-key token is simply not a token.
            token = null;
            return false;
        }
    }
}
