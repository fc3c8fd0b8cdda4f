/*
 * Keeps the list of server profiles and the active profile ID as one JSON document under a single
 * key in the secure client store. Every public operation takes the one-slot semaphore and then
 * calls LoadAsync, which returns the in-memory cache or reads and checks the stored document.
 * Operations that change the list build a new state and pass it to SaveAsync, which validates it,
 * writes it and then replaces the cache. Bootstrap profiles are used only when nothing is stored
 * yet. Once written, they are not consulted again.
 */
namespace ValmeRex.Sync.Client.Session;

using System.Text.Json;
using ValmeRex.Sync.Client.Abstractions;

/// <summary>
/// Stores only non-secret server endpoint metadata in the platform's protected
/// client store.
/// </summary>
public sealed class SecureServerProfileStore : IServerProfileStore, IDisposable
{
    /// <summary>
    /// The key carries a version suffix separate from the schema number inside the JSON. A document
    /// with any other schema number is rejected on load.
    /// </summary>
    private const string StorageKey = "valmerex.sync.server-profiles.v1";
    private const int CurrentSchemaVersion = 1;

    private readonly ISecureClientStore _secureStore;
    private readonly IReadOnlyList<ServerProfile> _bootstrapProfiles;
    private readonly string? _bootstrapActiveProfileId;
    private readonly bool _allowInsecureLoopback;
    /// <summary>
    /// Serializes every public operation, so the load, modify and save steps and the cached state
    /// are never interleaved.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>
    /// Stays null until the first successful load or save. After that it is returned without
    /// reading the secure store again, so outside changes to the stored value are not picked up.
    /// </summary>
    private ProfileState? _cachedState;

    public SecureServerProfileStore(
        ISecureClientStore secureStore,
        IEnumerable<ServerProfile>? bootstrapProfiles = null,
        string? bootstrapActiveProfileId = null,
        bool allowInsecureLoopback = false)
    {
        ArgumentNullException.ThrowIfNull(secureStore);

        _secureStore = secureStore;
        _bootstrapProfiles = (bootstrapProfiles ?? []).ToArray();
        _bootstrapActiveProfileId = bootstrapActiveProfileId;
        _allowInsecureLoopback = allowInsecureLoopback;
        // Bootstrap data is checked at construction, so an invalid, duplicate or unknown active ID
        // fails here rather than on first use.
        ValidateProfiles(_bootstrapProfiles, _bootstrapActiveProfileId);
    }

    public async Task<ServerProfile?> GetActiveAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var state = await LoadAsync(cancellationToken).ConfigureAwait(false);
            // First cannot miss here, because load and save both reject a state whose non-null
            // active ID has no matching profile.
            return state.ActiveProfileId is null
                ? null
                : state.Profiles.First(profile => string.Equals(
                    profile.Id,
                    state.ActiveProfileId,
                    StringComparison.Ordinal));
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<IReadOnlyList<ServerProfile>> GetProfilesAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // The list is copied to a new array so callers cannot change the cached state.
            return (await LoadAsync(cancellationToken).ConfigureAwait(false)).Profiles.ToArray();
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task UpsertAsync(
        ServerProfile profile,
        bool makeActive = false,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(profile);
        // The profile is validated before the gate is taken, so an invalid profile never waits on
        // the lock or reaches storage.
        profile.Validate(_allowInsecureLoopback);

        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var state = await LoadAsync(cancellationToken).ConfigureAwait(false);
            var profiles = state.Profiles.ToList();
            // Matching is by ordinal ID. An existing entry is replaced in place and keeps its
            // position; a new one is appended.
            var index = profiles.FindIndex(item =>
                string.Equals(item.Id, profile.Id, StringComparison.Ordinal));
            if (index >= 0)
            {
                profiles[index] = profile;
            }
            else
            {
                profiles.Add(profile);
            }

            // The new profile becomes active when asked, or when no profile is active yet. For
            // example, the first upsert into an empty store always becomes active.
            var activeProfileId = makeActive || state.ActiveProfileId is null
                ? profile.Id
                : state.ActiveProfileId;
            await SaveAsync(new ProfileState(activeProfileId, profiles), cancellationToken)
                .ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task SetActiveAsync(string profileId, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(profileId);

        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var state = await LoadAsync(cancellationToken).ConfigureAwait(false);
            if (!state.Profiles.Any(profile => string.Equals(profile.Id, profileId, StringComparison.Ordinal)))
            {
                throw new KeyNotFoundException($"Server profile '{profileId}' does not exist.");
            }

            // Setting the already active profile writes nothing.
            if (!string.Equals(state.ActiveProfileId, profileId, StringComparison.Ordinal))
            {
                await SaveAsync(state with { ActiveProfileId = profileId }, cancellationToken)
                    .ConfigureAwait(false);
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<bool> RemoveAsync(string profileId, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(profileId);

        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var state = await LoadAsync(cancellationToken).ConfigureAwait(false);
            var remaining = state.Profiles
                .Where(profile => !string.Equals(profile.Id, profileId, StringComparison.Ordinal))
                .ToArray();
            // No change in count means no profile had that ID, so nothing is saved and false is
            // returned.
            if (remaining.Length == state.Profiles.Count)
            {
                return false;
            }

            // Removing the active profile promotes the first remaining one. Removing the last
            // profile leaves the active ID null.
            var activeProfileId = string.Equals(state.ActiveProfileId, profileId, StringComparison.Ordinal)
                ? remaining.FirstOrDefault()?.Id
                : state.ActiveProfileId;
            await SaveAsync(new ProfileState(activeProfileId, remaining), cancellationToken)
                .ConfigureAwait(false);
            return true;
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<ProfileState> LoadAsync(CancellationToken cancellationToken)
    {
        if (_cachedState is not null)
        {
            return _cachedState;
        }

        var encoded = await _secureStore.GetAsync(StorageKey, cancellationToken).ConfigureAwait(false);
        // An empty or whitespace value counts as never stored. The bootstrap state is then written
        // back, so later loads read it from the store.
        if (string.IsNullOrWhiteSpace(encoded))
        {
            var bootstrapState = new ProfileState(
                _bootstrapActiveProfileId ?? _bootstrapProfiles.FirstOrDefault()?.Id,
                _bootstrapProfiles);
            await SaveAsync(bootstrapState, cancellationToken).ConfigureAwait(false);
            return bootstrapState;
        }

        try
        {
            var persisted = JsonSerializer.Deserialize<PersistedProfileState>(encoded)
                ?? throw new InvalidOperationException("The protected server-profile data is empty.");
            if (persisted.SchemaVersion != CurrentSchemaVersion)
            {
                throw new InvalidOperationException(
                    $"Unsupported protected server-profile schema version {persisted.SchemaVersion}.");
            }

            // A missing profile array is read as empty, and a blank Web URL becomes null instead
            // of failing to parse.
            var profiles = (persisted.Profiles ?? [])
                .Select(profile => new ServerProfile(
                    profile.Id,
                    CreateAbsoluteUri(profile.BaseUrl, "API"),
                    string.IsNullOrWhiteSpace(profile.WebBaseUrl)
                        ? null
                        : CreateAbsoluteUri(profile.WebBaseUrl!, "Web")))
                .ToArray();
            // Stored data gets the same checks as data being saved, so a hand-edited or corrupted
            // document cannot put a dangling active ID into the cache.
            ValidateProfiles(profiles, persisted.ActiveProfileId);

            // The cache is set only after every check passes. A failed load leaves it null, so the
            // next call reads the store again.
            _cachedState = new ProfileState(persisted.ActiveProfileId, profiles);
            return _cachedState;
        }
        catch (Exception exception) when (exception is JsonException or FormatException)
        {
            throw new InvalidOperationException(
                "The protected server-profile data is invalid and was not replaced.",
                exception);
        }
    }

    private async Task SaveAsync(ProfileState state, CancellationToken cancellationToken)
    {
        // Validation runs before anything is written, so an inconsistent state never reaches
        // storage or the cache.
        ValidateProfiles(state.Profiles, state.ActiveProfileId);
        var persisted = new PersistedProfileState
        {
            SchemaVersion = CurrentSchemaVersion,
            ActiveProfileId = state.ActiveProfileId,
            Profiles = state.Profiles.Select(profile => new PersistedServerProfile
            {
                Id = profile.Id,
                BaseUrl = profile.BaseUri.AbsoluteUri,
                WebBaseUrl = profile.WebBaseUri?.AbsoluteUri
            }).ToList()
        };

        var encoded = JsonSerializer.Serialize(persisted);
        await _secureStore.SetAsync(StorageKey, encoded, cancellationToken).ConfigureAwait(false);
        // The cache is replaced only after the write completes, so a failed write leaves the old
        // state in place. Copying to an array keeps later changes to the caller's list, such as
        // the List built in UpsertAsync, out of the cache.
        _cachedState = new ProfileState(state.ActiveProfileId, state.Profiles.ToArray());
    }

    private void ValidateProfiles(IReadOnlyList<ServerProfile> profiles, string? activeProfileId)
    {
        foreach (var profile in profiles)
        {
            profile.Validate(_allowInsecureLoopback);
        }

        // IDs are compared ordinally, so IDs that differ only in letter case count as distinct
        // profiles.
        var duplicate = profiles
            .GroupBy(profile => profile.Id, StringComparer.Ordinal)
            .FirstOrDefault(group => group.Count() > 1);
        if (duplicate is not null)
        {
            throw new InvalidOperationException($"Duplicate server profile ID '{duplicate.Key}'.");
        }

        // A null active ID is allowed, as in an empty store. A non-null one must name a profile in
        // the list.
        if (activeProfileId is not null && !profiles.Any(profile =>
                string.Equals(profile.Id, activeProfileId, StringComparison.Ordinal)))
        {
            throw new InvalidOperationException($"Active server profile '{activeProfileId}' does not exist.");
        }
    }

    private static Uri CreateAbsoluteUri(string value, string endpointName)
    {
        // The FormatException thrown here is caught in LoadAsync and wrapped with the inner error
        // kept.
        if (!Uri.TryCreate(value, UriKind.Absolute, out var uri))
        {
            throw new FormatException($"The protected server profile {endpointName} URL is invalid.");
        }

        return uri;
    }

    public void Dispose()
    {
        // Disposes the semaphore. Any later call that waits on the gate throws
        // ObjectDisposedException.
        _gate.Dispose();
    }

    /// <summary>
    /// An immutable snapshot of the state. SetActiveAsync derives a changed copy with a
    /// with-expression, and the other changes build a new instance.
    /// </summary>
    private sealed record ProfileState(
        string? ActiveProfileId,
        IReadOnlyList<ServerProfile> Profiles);

    /// <summary>
    /// The JSON shape written to the secure store. With default serializer options its property
    /// names are written exactly as declared.
    /// </summary>
    private sealed class PersistedProfileState
    {
        public int SchemaVersion { get; set; }

        public string? ActiveProfileId { get; set; }

        public List<PersistedServerProfile>? Profiles { get; set; }
    }

    private sealed class PersistedServerProfile
    {
        public string Id { get; set; } = string.Empty;

        public string BaseUrl { get; set; } = string.Empty;

        public string? WebBaseUrl { get; set; }
    }
}
