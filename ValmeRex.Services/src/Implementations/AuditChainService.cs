/*
 * Keeps an audit log as a hash chain, where each entry's SHA-256 covers its sequence number,
 * entity type, entity id, action, snapshot and the previous entry's hash. AppendEntryAsync reads
 * the highest-sequence entry under a shared lock and stores the next link.
 * VerifyChainIntegrityAsync replays all entries in ascending sequence and recomputes each hash.
 * GetAuditChainAsync lists up to 500 newest entries with optional filters. Each public method
 * catches exceptions and returns them as an OperationResult failure carrying the message.
 */
using System.Text;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;

namespace ValmeRex.Services.Implementations;

public class AuditChainService : IAuditChainService
{
    private readonly IRepository<AuditChain> _repo;
    /// <summary>
    /// Static, so every instance in this process shares it; it serializes the read-last-then-insert
    /// step so two appends cannot take the same sequence number or previous hash.
    /// </summary>
    private static readonly SemaphoreSlim _appendLock = new(1, 1);

    public AuditChainService(IRepository<AuditChain> repo)
    {
        _repo = repo;
    }

    public async Task<OperationResult<IEnumerable<AuditChainDto>>> GetAuditChainAsync(
        string? entityType = null, DateTime? from = null, DateTime? to = null,
        CancellationToken ct = default)
    {
        try
        {
            var q = _repo.Query().AsQueryable();
            if (!string.IsNullOrEmpty(entityType)) q = q.Where(e => e.EntityType == entityType);
            if (from.HasValue) q = q.Where(e => e.Timestamp >= from.Value);
            if (to.HasValue)   q = q.Where(e => e.Timestamp <= DateRanges.EndOfDay(to.Value));
            // Ordered newest first by sequence and capped at 500 rows; mapping to DTOs runs in
            // memory after ToListAsync.
            return OperationResult<IEnumerable<AuditChainDto>>.Success(
                (await q.OrderByDescending(e => e.SequenceNumber).Take(500).ToListAsync(ct))
                .Select(MapToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<AuditChainDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<AuditChainDto>> AppendEntryAsync(
        AuditChainDto dto, CancellationToken ct = default)
    {
        try
        {
            // Acquired outside the inner try, so Release runs only after a successful wait;
            // cancellation while waiting lands in the outer catch as a Failure.
            await _appendLock.WaitAsync(ct);
            try
            {
            var last = await _repo.Query()
                .OrderByDescending(e => e.SequenceNumber)
                .FirstOrDefaultAsync(ct);

            // On an empty store this gives sequence 1 with an empty previous hash; if the last
            // entry is 41, the new one is 42 and links to entry 41's CurrentHash.
            var seq          = (last?.SequenceNumber ?? 0) + 1;
            var previousHash = last?.CurrentHash ?? string.Empty;

            // Field order and separators must match the verification input exactly, or every newly
            // appended entry fails verification.
            var rawInput = $"{seq}|{dto.EntityType}|{dto.EntityId}|{dto.Action}|{dto.DataSnapshot}|{previousHash}";
            var currentHash = ComputeSha256(rawInput);

            var entity = new AuditChain
            {
                SequenceNumber = seq,
                EntityType     = dto.EntityType,
                EntityId       = dto.EntityId,
                Action         = dto.Action,
                PerformedBy    = dto.PerformedBy,
                Timestamp      = DateTime.UtcNow,
                DataSnapshot   = dto.DataSnapshot,
                PreviousHash   = previousHash,
                CurrentHash    = currentHash,
            };
            var saved = await _repo.AddAsync(entity, ct);
            return OperationResult<AuditChainDto>.Success(MapToDto(saved));
            }
            finally { _appendLock.Release(); }
        }
        catch (Exception ex) { return OperationResult<AuditChainDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<bool>> VerifyChainIntegrityAsync(CancellationToken ct = default)
    {
        try
        {
            var ordered = await _repo.Query()
                .OrderBy(e => e.SequenceNumber)
                .ToListAsync(ct);

            // The first entry in sequence order must carry an empty PreviousHash to pass.
            string expectedPrev = string.Empty;
            foreach (var entry in ordered)
            {
                // A broken link or a mismatched hash is reported as Success(false), not as a
                // failure.
                if (entry.PreviousHash != expectedPrev)
                    return OperationResult<bool>.Success(false);

                var rawInput    = $"{entry.SequenceNumber}|{entry.EntityType}|{entry.EntityId}|{entry.Action}|{entry.DataSnapshot}|{expectedPrev}";
                var currentHash = ComputeSha256(rawInput);
                if (entry.CurrentHash != currentHash)
                    return OperationResult<bool>.Success(false);

                expectedPrev = entry.CurrentHash;
            }
            return OperationResult<bool>.Success(true);
        }
        catch (Exception ex) { return OperationResult<bool>.Failure(ex.Message); }
    }

    /// <summary>
    /// Produces 64 lowercase hex characters, and hashes are compared as exact strings, so the
    /// casing must stay consistent.
    /// </summary>
    private static string ComputeSha256(string input) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(input)));

    private static AuditChainDto MapToDto(AuditChain e) => new()
    {
        Id             = e.Id,
        SequenceNumber = e.SequenceNumber,
        EntityType     = e.EntityType,
        EntityId       = e.EntityId,
        Action         = e.Action,
        PerformedBy    = e.PerformedBy,
        Timestamp      = e.Timestamp,
        DataSnapshot   = e.DataSnapshot,
        PreviousHash   = e.PreviousHash,
        CurrentHash    = e.CurrentHash,
    };
}
