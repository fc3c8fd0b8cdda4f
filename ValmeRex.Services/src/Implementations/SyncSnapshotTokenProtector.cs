using System.Text.Json;
using Microsoft.AspNetCore.DataProtection;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Seals snapshot continuation tokens with ASP.NET Core Data Protection, so a client can hand a
/// token back but cannot read, forge or alter it. Expiry is checked by the caller from the
/// token's ExpiresAtUtc.
/// </summary>
public sealed class SyncSnapshotTokenProtector : ISyncSnapshotTokenProtector
{
    private const string Purpose = "ValmeRex.Sync.SnapshotToken.v1";

    private readonly IDataProtector _protector;

    public SyncSnapshotTokenProtector(IDataProtectionProvider provider)
    {
        _protector = provider.CreateProtector(Purpose);
    }

    public string Protect(SyncSnapshotToken token) =>
        _protector.Protect(JsonSerializer.Serialize(token));

    public bool TryUnprotect(string protectedToken, out SyncSnapshotToken? token)
    {
        token = null;
        if (string.IsNullOrWhiteSpace(protectedToken)) return false;
        try
        {
            token = JsonSerializer.Deserialize<SyncSnapshotToken>(_protector.Unprotect(protectedToken));
            return token is not null;
        }
        catch (Exception ex) when (ex is System.Security.Cryptography.CryptographicException or JsonException or FormatException)
        {
            token = null;
            return false;
        }
    }
}
