/*
 * Resolves scanned barcode values to the records they were registered against, and manages those
 * registrations. RegisterAsync creates an active registration. LookupAsync finds only active,
 * non-deleted registrations and stamps each hit with a scan time. DeactivateAsync clears IsActive,
 * which hides a barcode from lookups but leaves it in GetByEntityAsync listings. Every method
 * turns a thrown exception into a Failure result carrying the exception message.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class BarcodeService : IBarcodeService
{
    private readonly ServerDbContext _context;

    public BarcodeService(ServerDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// A miss is still a Success with Found = false, so callers must check Found rather than the
    /// result's success state.
    /// </summary>
    public async Task<OperationResult<BarcodeLookupResultDto>> LookupAsync(string barcodeValue, CancellationToken ct = default)
    {
        try
        {
            var reg = await _context.Set<BarcodeRegistration>()
                .FirstOrDefaultAsync(b => b.BarcodeValue == barcodeValue && b.IsActive && !b.IsDeleted, ct);

            if (reg == null)
            {
                return OperationResult<BarcodeLookupResultDto>.Success(new BarcodeLookupResultDto { Found = false });
            }

            // A successful lookup writes to the database: ScannedAt is saved before the display
            // name is resolved.
            reg.ScannedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);

            string? displayName = null;
            // Only "Patient" registrations get a DisplayName. Any other EntityType string,
            // including a different casing, returns a null DisplayName alongside the type and id.
            if (reg.EntityType == "Patient")
            {
                var p = await _context.Set<Patient>().FindAsync(new object[] { reg.EntityId }, ct);
                displayName = p?.Name;
            }

            return OperationResult<BarcodeLookupResultDto>.Success(new BarcodeLookupResultDto
            {
                EntityType = reg.EntityType,
                EntityId = reg.EntityId,
                DisplayName = displayName,
                Found = true
            });
        }
        catch (Exception ex)
        {
            return OperationResult<BarcodeLookupResultDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Nothing here checks whether the same BarcodeValue is already registered. LookupAsync takes
    /// the first active match the query returns.
    /// </summary>
    public async Task<OperationResult<BarcodeRegistrationDto>> RegisterAsync(BarcodeRegistrationCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            var entity = new BarcodeRegistration
            {
                BarcodeValue = dto.BarcodeValue,
                BarcodeType = dto.BarcodeType,
                EntityType = dto.EntityType,
                EntityId = dto.EntityId,
                IsActive = true
            };
            _context.Set<BarcodeRegistration>().Add(entity);
            await _context.SaveChangesAsync(ct);

            // The DTO is built from the entity after saving, so it carries the stored Id.
            // ScannedAt stays unset because the barcode has not been scanned yet.
            return OperationResult<BarcodeRegistrationDto>.Success(new BarcodeRegistrationDto
            {
                Id = entity.Id,
                BarcodeValue = entity.BarcodeValue,
                BarcodeType = entity.BarcodeType,
                EntityType = entity.EntityType,
                EntityId = entity.EntityId,
                IsActive = entity.IsActive
            });
        }
        catch (Exception ex)
        {
            return OperationResult<BarcodeRegistrationDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Deactivation leaves IsDeleted untouched, so the row still appears in GetByEntityAsync with
    /// IsActive false. An unknown id gets a not-found error instead of a Failure.
    /// </summary>
    public async Task<OperationResult> DeactivateAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _context.Set<BarcodeRegistration>().FindAsync(new object[] { id }, ct);
            if (entity == null)
            {
                var nf = new OperationResult();
                nf.AddNotFoundError("Barcode");
                return nf;
            }
            entity.IsActive = false;
            entity.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Inactive registrations are included; only soft-deleted ones are excluded. When nothing
    /// matches, the result is a Success with an empty list.
    /// </summary>
    public async Task<OperationResult<IEnumerable<BarcodeRegistrationDto>>> GetByEntityAsync(string entityType, Guid entityId, CancellationToken ct = default)
    {
        try
        {
            var items = await _context.Set<BarcodeRegistration>()
                .Where(b => b.EntityType == entityType && b.EntityId == entityId && !b.IsDeleted)
                .Select(b => new BarcodeRegistrationDto
                {
                    Id = b.Id,
                    BarcodeValue = b.BarcodeValue,
                    BarcodeType = b.BarcodeType,
                    EntityType = b.EntityType,
                    EntityId = b.EntityId,
                    IsActive = b.IsActive,
                    ScannedAt = b.ScannedAt
                })
                .ToListAsync(ct);
            return OperationResult<IEnumerable<BarcodeRegistrationDto>>.Success(items);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<BarcodeRegistrationDto>>.Failure(ex.Message);
        }
    }
}
