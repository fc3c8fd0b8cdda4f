/*
 * Activates the offline cache only after the active server profile advertises the full Sync V2
 * protocol with limits that fit this client's batch and page sizes. EnsureActivatedAsync compares
 * a stored hash of the profile and options against a freshly computed one and returns at once on a
 * match. Otherwise, under a single-entry semaphore, it fetches capabilities with bounded, growing
 * retries, validates them and records the hash. Changing the profile id, base URI, required
 * version, batch size or page size therefore forces a new activation.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Sync.Client.Abstractions;
using ValmeRex.Sync.Client.Transport;
using Microsoft.Extensions.Options;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace ValmeRex.Sync.Client.Services;

public sealed class ClientProtocolActivationGate : IClientProtocolActivationGate
{
    /// <summary>
    /// Upper bound for each pause between capability probes; the doubling in the retry loop stops
    /// growing here.
    /// </summary>
    private static readonly TimeSpan MaxActivationRetryDelay = TimeSpan.FromSeconds(5);
    private const int RequiredProtocolVersion = 2;
    private readonly IServerProfileStore _profiles;
    private readonly ISecureClientStore _secureStore;
    private readonly ISyncV2Transport _transport;
    private readonly ClientSyncOptions _options;
    /// <summary>
    /// Lets one caller at a time probe the server, so concurrent first-time activations do not each
    /// call the transport.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public ClientProtocolActivationGate(IServerProfileStore profiles, ISecureClientStore secureStore, ISyncV2Transport transport, IOptions<ClientSyncOptions> options)
    {
        _profiles = profiles; _secureStore = secureStore; _transport = transport; _options = options.Value;
    }

    public async Task EnsureActivatedAsync(CancellationToken cancellationToken = default)
    {
        _options.Validate();
        var profile = await _profiles.GetActiveAsync(cancellationToken).ConfigureAwait(false)
            ?? throw new InvalidOperationException("A server profile is required before activating the offline cache.");
        profile.Validate(_options.AllowInsecureLoopback);
        var key = ActivationKey(profile.Id);
        var fingerprint = Fingerprint(profile, _options);
        // Fast path without taking the semaphore when this exact configuration was already
        // activated.
        if (string.Equals(await _secureStore.GetAsync(key, cancellationToken).ConfigureAwait(false), fingerprint, StringComparison.Ordinal)) return;
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Checked again after waiting, because a caller that held the semaphore may have just
            // stored the same fingerprint.
            if (string.Equals(await _secureStore.GetAsync(key, cancellationToken).ConfigureAwait(false), fingerprint, StringComparison.Ordinal)) return;
            ValidateCapabilities(await GetCapabilitiesWithRetryAsync(profile, cancellationToken).ConfigureAwait(false), _options);
            // Stored only after validation passes, so a rejected or failed probe leaves nothing
            // recorded and the next call probes again.
            await _secureStore.SetAsync(key, fingerprint, cancellationToken).ConfigureAwait(false);
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Retries transient failures until ActivationTimeout elapses. A timeout is reported as
    /// ClientProtocolActivationRequiredException, while caller cancellation and non-transient
    /// errors propagate unchanged.
    /// </summary>
    private async Task<SyncCapabilitiesResponse> GetCapabilitiesWithRetryAsync(ServerProfile profile, CancellationToken cancellationToken)
    {
        using var activationTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        activationTimeout.CancelAfter(_options.ActivationTimeout);
        var stopwatch = Stopwatch.StartNew();
        var retryDelay = Min(_options.ActivationInitialRetryDelay, MaxActivationRetryDelay);
        Exception? lastTransientFailure = null;
        while (true)
        {
            // The filters separate the linked timeout firing from the caller's own token being
            // cancelled.
            try { return await _transport.GetCapabilitiesAsync(profile, activationTimeout.Token).ConfigureAwait(false); }
            catch (OperationCanceledException exception) when (!cancellationToken.IsCancellationRequested && activationTimeout.IsCancellationRequested)
            { throw ActivationRequired(profile, lastTransientFailure ?? exception); }
            catch (Exception exception) when (IsTransientFailure(exception)) { lastTransientFailure = exception; }
            cancellationToken.ThrowIfCancellationRequested();
            var remaining = _options.ActivationTimeout - stopwatch.Elapsed;
            // Checked before sleeping so a probe that failed near the deadline does not wait past
            // it.
            if (remaining <= TimeSpan.Zero || activationTimeout.IsCancellationRequested) throw ActivationRequired(profile, lastTransientFailure);
            // The pause is clipped to the remaining budget. For example, with 0.5 s remaining and
            // a 2 s delay, it waits 0.5 s.
            try { await Task.Delay(Min(retryDelay, remaining), activationTimeout.Token).ConfigureAwait(false); }
            catch (OperationCanceledException exception) when (!cancellationToken.IsCancellationRequested && activationTimeout.IsCancellationRequested)
            { throw ActivationRequired(profile, lastTransientFailure ?? exception); }
            // Doubles up to the cap. An initial delay of 1 s gives pauses of 1, 2, 4, 5, 5 s.
            retryDelay = Min(retryDelay + retryDelay, MaxActivationRetryDelay);
        }
    }

    /// <summary>
    /// A null status code covers requests that produced no HTTP response, such as connection
    /// failures; other status codes are not retried.
    /// </summary>
    private static bool IsTransientFailure(Exception exception) =>
        exception is HttpRequestException { StatusCode: null or HttpStatusCode.RequestTimeout or HttpStatusCode.BadGateway or HttpStatusCode.ServiceUnavailable or HttpStatusCode.GatewayTimeout };

    private static ClientProtocolActivationRequiredException ActivationRequired(ServerProfile profile, Exception? innerException) => new(profile.Id, profile.BaseUri, innerException!);

    private static TimeSpan Min(TimeSpan first, TimeSpan second) => first <= second ? first : second;

    internal static void ValidateCapabilities(SyncCapabilitiesResponse capabilities, ClientSyncOptions options)
    {
        if (!capabilities.SyncV2Supported || capabilities.ProtocolVersion < RequiredProtocolVersion || !capabilities.SupportsSnapshot || !capabilities.SupportsIdempotentMutations || !capabilities.SupportsServerWinsConflicts)
            throw new InvalidOperationException("The selected server does not advertise the complete Sync V2 protocol required by this client.");
        // Equal values pass; only a client size above the server maximum is rejected.
        if (capabilities.MaxMutationsPerBatch < options.BatchSize)
            throw new InvalidOperationException($"ClientSync:BatchSize ({options.BatchSize}) exceeds the server capability ({capabilities.MaxMutationsPerBatch}).");
        if (capabilities.MaxPageSize < options.PageSize)
            throw new InvalidOperationException($"ClientSync:PageSize ({options.PageSize}) exceeds the server capability ({capabilities.MaxPageSize}).");
    }
    /// <summary>
    /// Hashes the profile id so each profile gets its own fixed-length store key.
    /// </summary>
    private static string ActivationKey(string profileId) => "valmerex.sync.protocol-v2." + Hash(profileId);
    /// <summary>
    /// Joins with '|' and hashes, so any change to a listed value yields a different fingerprint.
    /// </summary>
    private static string Fingerprint(ServerProfile profile, ClientSyncOptions options) =>
        Hash(string.Join('|', profile.Id, profile.BaseUri.AbsoluteUri, RequiredProtocolVersion, options.BatchSize, options.PageSize));
    private static string Hash(string value) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value)));
}
