using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Protects a snapshot continuation token so the client cannot forge or alter it.
/// </summary>
public interface ISyncSnapshotTokenProtector
{
    string Protect(SyncSnapshotToken token);
    /// <summary>
    /// Check the return value before using token, which is nullable.
    /// </summary>
    bool TryUnprotect(string protectedToken, out SyncSnapshotToken? token);
}
