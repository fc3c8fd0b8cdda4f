/*
 * Records electronic signatures against other entities, fingerprints each signature payload with
 * SHA-256, and later checks or withdraws them. Creation parses the entity type and method names
 * into enums, hashes the raw SignatureData into HashValue, stores the row through the repository
 * and reads it back. Verification recomputes that hash from the stored payload and compares it
 * with HashValue. Each public method catches exceptions and returns them as a failed
 * OperationResult carrying the exception message, and every returned DTO is built by MapToDto.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using System.Security.Cryptography;
using System.Text;

namespace ValmeRex.Services.Implementations;

public class ElectronicSignatureService : IElectronicSignatureService
{
    /// <summary>
    /// Repository behind every read and write here; each lookup starts from its Query() method.
    /// </summary>
    private readonly IRepository<ElectronicSignature> _signatureRepo;
    private readonly ValmeRex.Data.DbContext.ClinicDbContext _context;

    public ElectronicSignatureService(
        IRepository<ElectronicSignature> signatureRepo,
        ValmeRex.Data.DbContext.ClinicDbContext context)
    {
        _signatureRepo = signatureRepo;
        _context = context;
    }

    /// <summary>
    /// Creates and persists an <see cref="ElectronicSignature"/> record, computing a SHA-256
    /// hash of the signature payload so tampering can be detected later.
    /// </summary>
    public async Task<OperationResult<ElectronicSignatureDto>> CreateSignatureAsync(
        ElectronicSignatureCreateDto dto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Enum.TryParse is case-sensitive in this form, so a name that differs only in letter
            // case falls back to Other, and an unparsable method name becomes Drawn.
            var entityType = Enum.TryParse<SignatureEntityType>(dto.EntityType, out var et)
                ? et
                : SignatureEntityType.Other;
            var method = Enum.TryParse<SignatureMethod>(dto.Method, out var m) ? m : SignatureMethod.Drawn;

            // SignerName is trimmed without a null check, so a null name throws and ends as a
            // failed result, while the optional strings stay null. SignedAt uses local time, and
            // every new record starts out valid.
            var entity = new ElectronicSignature
            {
                SignedByUserId = dto.SignedByUserId,
                PatientId = dto.PatientId,
                EntityType = entityType,
                EntityId = dto.EntityId,
                SignerName = dto.SignerName.Trim(),
                SignerRole = dto.SignerRole?.Trim(),
                SignatureData = dto.SignatureData,
                Method = method,
                IpAddress = dto.IpAddress?.Trim(),
                DeviceInfo = dto.DeviceInfo?.Trim(),
                SignedAt = DateTime.Now,
                IsValid = true,
                Notes = dto.Notes?.Trim(),
            };

            // The hash covers only the UTF-8 bytes of SignatureData, not the signer or entity
            // fields. SHA-256 gives 32 bytes, which Base64 turns into a 44-character string. A
            // null payload makes GetBytes throw, which is returned as a failure.
            using var sha = SHA256.Create();
            var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(dto.SignatureData));
            entity.HashValue = Convert.ToBase64String(hash);

            await _signatureRepo.AddAsync(entity, cancellationToken);

            // Reads the row back by the Id the entity holds after AddAsync, so the returned DTO
            // comes from the repository query rather than from the in-memory object.
            var created = await _signatureRepo.Query()
                .FirstOrDefaultAsync(s => s.Id == entity.Id, cancellationToken);
            return OperationResult<ElectronicSignatureDto>.Success(MapToDto(created!));
        }
        catch (Exception ex)
        {
            return OperationResult<ElectronicSignatureDto>.Failure(ex.Message);
        }
    }

    /// <summary>Gets a signature by Id.</summary>
    public async Task<OperationResult<ElectronicSignatureDto>> GetByIdAsync(
        Guid id,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var signature = await _signatureRepo.Query()
                .FirstOrDefaultAsync(s => s.Id == id, cancellationToken);
            // A missing id is reported as a failure with a fixed message, not as an exception.
            return signature is null
                ? OperationResult<ElectronicSignatureDto>.Failure("Signature not found")
                : OperationResult<ElectronicSignatureDto>.Success(MapToDto(signature));
        }
        catch (Exception ex)
        {
            return OperationResult<ElectronicSignatureDto>.Failure(ex.Message);
        }
    }

    /// <summary>Gets all signatures for an entity.</summary>
    public async Task<OperationResult<IEnumerable<ElectronicSignatureDto>>> GetByEntityAsync(
        string entityType,
        Guid entityId,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var query = _signatureRepo.Query().AsQueryable();
            // Unrecognised names map to Other, matching how CreateSignatureAsync stores them.
            if (!Enum.TryParse<SignatureEntityType>(entityType, out var et))
            {
                et = SignatureEntityType.Other;
            }
            query = query.Where(s => s.EntityType == et && s.EntityId == entityId);

            // Newest signatures come first.
            var signatures = await query.OrderByDescending(s => s.SignedAt).ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<ElectronicSignatureDto>>.Success(signatures.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ElectronicSignatureDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Verifies that a signature's stored hash still matches its content, and that the
    /// signature has not been invalidated.
    /// </summary>
    public async Task<OperationResult<ElectronicSignatureDto>> VerifySignatureAsync(
        Guid id,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _signatureRepo.Query()
                .FirstOrDefaultAsync(s => s.Id == id, cancellationToken);
            if (entity == null)
            {
                return OperationResult<ElectronicSignatureDto>.Failure("Signature not found");
            }

            using var sha = SHA256.Create();
            // Computed exactly as in CreateSignatureAsync, so a payload that has changed since
            // creation gives a different Base64 string.
            var computed = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(entity.SignatureData)));

            // Store the computed hash when none has been recorded yet.
            if (string.IsNullOrWhiteSpace(entity.HashValue))
            {
                entity.HashValue = computed;
                await _signatureRepo.UpdateAsync(entity, cancellationToken);
            }
            else if (!string.Equals(computed, entity.HashValue, StringComparison.Ordinal))
            {
                // On a mismatch the record is marked invalid and a marker is appended to Notes,
                // but the result is still Success, so callers must read IsValid from the DTO. A
                // record that keeps mismatching gets the marker appended again on every call.
                entity.IsValid = false;
                entity.Notes = string.IsNullOrWhiteSpace(entity.Notes)
                    ? "Signature hash verification failed"
                    : $"{entity.Notes} | Signature hash verification failed";
                await _signatureRepo.UpdateAsync(entity, cancellationToken);
            }

            // When the hashes match nothing is written and IsValid is returned as stored, so a
            // signature invalidated earlier still reports false.
            return OperationResult<ElectronicSignatureDto>.Success(MapToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<ElectronicSignatureDto>.Failure(ex.Message);
        }
    }

    /// <summary>Invalidates an electronic signature.</summary>
    public async Task<OperationResult> InvalidateSignatureAsync(
        Guid id,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _signatureRepo.Query().FirstOrDefaultAsync(s => s.Id == id, cancellationToken);
            if (entity == null)
            {
                return OperationResult.Failure("Signature not found");
            }

            // Nothing stops a repeat call, so invalidating twice appends a second marker. The
            // timestamp is UTC in round-trip (O) format, and because IsNullOrEmpty is used here, a
            // whitespace-only note is kept and joined with " | ".
            entity.IsValid = false;
            entity.Notes = string.IsNullOrEmpty(entity.Notes)
                ? $"Invalidated at {DateTime.UtcNow:O}"
                : $"{entity.Notes} | Invalidated at {DateTime.UtcNow:O}";

            await _signatureRepo.UpdateAsync(entity, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Copies identity, signer and status fields and turns both enums into their names;
    /// SignatureData, HashValue, IpAddress and DeviceInfo are left out of the DTO.
    /// </summary>
    private static ElectronicSignatureDto MapToDto(ElectronicSignature s) => new()
    {
        Id = s.Id,
        SignedByUserId = s.SignedByUserId,
        PatientId = s.PatientId,
        EntityType = s.EntityType.ToString(),
        EntityId = s.EntityId,
        SignerName = s.SignerName,
        SignerRole = s.SignerRole,
        Method = s.Method.ToString(),
        SignedAt = s.SignedAt,
        IsValid = s.IsValid,
        Notes = s.Notes,
    };
}
