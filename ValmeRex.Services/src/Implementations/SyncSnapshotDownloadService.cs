/*
 * Serves a full clinic snapshot to one device in chunks, handing the row reading to a
 * SyncV2Service built over the same context and token protector. The first call fixes the
 * journal's upper cursor in a new token. Each chunk returns the protected token for the next one.
 * When a chunk finishes the last entity type, no token is returned and the device is marked as
 * holding a complete copy. Every exception becomes a failure result carrying its message.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// The chunked snapshot download: the same ordered rows as a Sync V2 snapshot, stamped with the
/// journal cursor taken at the start, resumed through a protected token that carries the tenant,
/// the device and the position.
/// </summary>
public class SyncSnapshotDownloadService : ISyncSnapshotDownloadService
{
    private readonly ClinicDbContext _context;
    private readonly ISyncSnapshotTokenProtector _tokens;
    private readonly SyncV2Service _snapshots;

    public SyncSnapshotDownloadService(ClinicDbContext context, ISyncSnapshotTokenProtector tokens)
    {
        _context = context;
        _tokens = tokens;
        // The service is created here rather than injected, so it shares this context and
        // protector; ReadSnapshotAsync and MarkSnapshotCompletedAsync are internal members of it.
        _snapshots = new SyncV2Service(context, tokens);
    }

    public async Task<OperationResult<SyncSnapshotDownloadResponse>> StartDownloadAsync(
        Guid tenantId,
        string deviceId,
        int chunkSize,
        bool skipSeedMedications,
        CancellationToken ct = default)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(deviceId))
                return OperationResult<SyncSnapshotDownloadResponse>.Failure("A device id is required.");

            // The upper cursor is read before any row. Every record of the download is stamped
            // with it, so the device can later pull journal changes past it to pick up writes made
            // while it downloaded.
            var token = new SyncSnapshotToken
            {
                TenantId = tenantId,
                DeviceId = deviceId,
                UpperCursor = await SyncJournalRetentionStore.GetUpperCursorAsync(_context, ct),
                SkipSeedMedications = skipSeedMedications
            };
            // The new token has no expiry yet. ReadAsync either finishes in this one chunk or
            // returns a successor token with a fresh one-hour expiry.
            return OperationResult<SyncSnapshotDownloadResponse>.Success(await ReadAsync(token, chunkSize, ct));
        }
        catch (Exception ex) { return OperationResult<SyncSnapshotDownloadResponse>.Failure(ex.Message); }
    }

    public async Task<OperationResult<SyncSnapshotDownloadResponse>> GetNextChunkAsync(
        Guid tenantId,
        string resumeToken,
        CancellationToken ct = default)
    {
        try
        {
            // A token for another tenant, or one past its expiry, is refused the same way as one
            // that cannot be unprotected.
            if (!_tokens.TryUnprotect(resumeToken, out var token) || token is null
                || token.TenantId != tenantId || token.ExpiresAtUtc < DateTime.UtcNow)
            {
                return OperationResult<SyncSnapshotDownloadResponse>.Failure(
                    "The download token is invalid or has expired. Start the download again.");
            }
            // Follow-up chunks always use the default of 250 rows, whatever chunk size the
            // download started with.
            return OperationResult<SyncSnapshotDownloadResponse>.Success(await ReadAsync(token, SyncV2Service.DefaultPageSize, ct));
        }
        catch (Exception ex) { return OperationResult<SyncSnapshotDownloadResponse>.Failure(ex.Message); }
    }

    private async Task<SyncSnapshotDownloadResponse> ReadAsync(SyncSnapshotToken token, int chunkSize, CancellationToken ct)
    {
        var (page, next) = await _snapshots.ReadSnapshotAsync(token, chunkSize, ct);
        // A null next token means every entity type has been read. The device is flagged as
        // complete, which ProcessBatchAsync requires before it will serve journal changes.
        if (next is null)
            await _snapshots.MarkSnapshotCompletedAsync(token.TenantId, token.DeviceId, DateTime.UtcNow, ct);
        return new SyncSnapshotDownloadResponse
        {
            UpperCursor = page.UpperCursor,
            Records = page.Records,
            ResumeToken = next is null ? null : _tokens.Protect(next),
            IsComplete = page.IsComplete
        };
    }
}
