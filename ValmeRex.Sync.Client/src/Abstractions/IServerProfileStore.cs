using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Sync.Client.Abstractions;

/// <summary>
/// Explicit server/account/device profile management. Implementations must
/// keep tokens and device identifiers out of ordinary settings storage.
/// The returned object is a diagnostic copy and must not carry bearer or device
/// authentication material.
/// </summary>
public interface IServerProfileStore
{
    /// <summary>Returns the active profile without creating or persisting an implicit one.</summary>
    Task<ServerProfile?> GetActiveAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists at most the active profile: an empty array when none is active, otherwise a single
    /// entry. Stores that keep only one profile still satisfy callers that enumerate.
    /// </summary>
    async Task<IReadOnlyList<ServerProfile>> GetProfilesAsync(CancellationToken cancellationToken = default)
    {
        var active = await GetActiveAsync(cancellationToken).ConfigureAwait(false);
        return active is null ? Array.Empty<ServerProfile>() : new[] { active };
    }

    /// <summary>
    /// The write members default to throwing NotSupportedException. A store that implements only
    /// GetActiveAsync is therefore read-only, and callers must handle that exception.
    /// </summary>
    Task UpsertAsync(ServerProfile profile, bool makeActive = false, CancellationToken cancellationToken = default)
        => throw new NotSupportedException("This server profile store is read-only.");

    Task SetActiveAsync(string profileId, CancellationToken cancellationToken = default)
        => throw new NotSupportedException("This server profile store is read-only.");

    Task<bool> RemoveAsync(string profileId, CancellationToken cancellationToken = default)
        => throw new NotSupportedException("This server profile store is read-only.");
}
