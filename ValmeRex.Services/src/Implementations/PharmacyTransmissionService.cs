/*
 * Records prescriptions sent to pharmacies and keeps the pharmacy directory those sends refer to,
 * all through the injected database context. Transmissions and directory entries are soft-deleted
 * by an IsDeleted flag, which the list and search queries skip. TransmitAsync links the two
 * tables: it finds the directory entry whose PharmacyCode equals the caller's PharmacyId and uses
 * it for the display name. RetryAsync later sets a transmission back to Sent and counts the
 * attempt. Reads project straight to DTOs inside the query, and every method turns any exception,
 * cancellation included, into a Failure holding the exception message.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class PharmacyTransmissionService : IPharmacyTransmissionService
{
    private readonly ServerDbContext _ctx;
    public PharmacyTransmissionService(ServerDbContext context) { _ctx = context; }

    public async Task<OperationResult<IEnumerable<PharmacyTransmissionDto>>> GetAllTransmissionsAsync(CancellationToken ct = default)
    {
        try
        {
            // Lists every non-deleted transmission, newest SentDate first; the projection runs in
            // the query, so only the DTO's columns are read.
            var list = await _ctx.Set<PharmacyTransmission>()
                .Where(t => !t.IsDeleted)
                .OrderByDescending(t => t.SentDate)
                .Select(t => new PharmacyTransmissionDto
                {
                    Id = t.Id, EPrescriptionId = t.EPrescriptionId, PharmacyName = t.PharmacyName,
                    Status = t.Status, SentDate = t.SentDate, AcknowledgedDate = t.AcknowledgedDate,
                    ErrorMessage = t.ErrorMessage, RetryCount = t.RetryCount
                })
                .ToListAsync(ct);
            return OperationResult<IEnumerable<PharmacyTransmissionDto>>.Success(list);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PharmacyTransmissionDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<PharmacyTransmissionDto>>> GetByPrescriptionAsync(Guid prescriptionId, CancellationToken ct = default)
    {
        try
        {
            // Same projection and order as GetAllTransmissionsAsync, narrowed to one prescription;
            // an unknown prescription id yields a successful empty list.
            var list = await _ctx.Set<PharmacyTransmission>()
                .Where(t => t.EPrescriptionId == prescriptionId && !t.IsDeleted)
                .OrderByDescending(t => t.SentDate)
                .Select(t => new PharmacyTransmissionDto
                {
                    Id = t.Id, EPrescriptionId = t.EPrescriptionId, PharmacyName = t.PharmacyName,
                    Status = t.Status, SentDate = t.SentDate, AcknowledgedDate = t.AcknowledgedDate,
                    ErrorMessage = t.ErrorMessage, RetryCount = t.RetryCount
                })
                .ToListAsync(ct);
            return OperationResult<IEnumerable<PharmacyTransmissionDto>>.Success(list);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PharmacyTransmissionDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PharmacyTransmissionDto>> TransmitAsync(PharmacyTransmissionCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // The directory is matched on PharmacyCode, not on its Id, and soft-deleted entries
            // are ignored; a missing entry does not stop the transmission from being recorded.
            var pharmacy = await _ctx.Set<PharmacyDirectory>().FirstOrDefaultAsync(p => p.PharmacyCode == dto.PharmacyId && !p.IsDeleted, ct);
            var entity = new PharmacyTransmission
            {
                EPrescriptionId = dto.EPrescriptionId,
                PharmacyId = dto.PharmacyId,
                PharmacyName = pharmacy?.PharmacyName ?? dto.PharmacyId,
                Status = PharmacyTransmissionStatus.Sent,
                SentDate = DateTime.UtcNow
            };
            _ctx.Set<PharmacyTransmission>().Add(entity);
            await _ctx.SaveChangesAsync(ct);
            // Built from the saved entity so Id holds the new row's key; AcknowledgedDate and
            // ErrorMessage are left at the DTO's defaults.
            return OperationResult<PharmacyTransmissionDto>.Success(new PharmacyTransmissionDto
            {
                Id = entity.Id, EPrescriptionId = entity.EPrescriptionId, PharmacyName = entity.PharmacyName,
                Status = entity.Status, SentDate = entity.SentDate, RetryCount = entity.RetryCount
            });
        }
        catch (Exception ex) { return OperationResult<PharmacyTransmissionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> RetryAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // FindAsync matches by key without checking IsDeleted, so a soft-deleted transmission
            // can still be retried.
            var entity = await _ctx.Set<PharmacyTransmission>().FindAsync(new object[] { id }, ct);
            if (entity == null) { var nf = new OperationResult(); nf.AddNotFoundError("PharmacyTransmission"); return nf; }
            // Each call adds one attempt, e.g. RetryCount 2 becomes 3, then sets Status back to
            // Sent; AcknowledgedDate and ErrorMessage are left as they were.
            entity.RetryCount++;
            entity.Status = PharmacyTransmissionStatus.Sent;
            entity.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<PharmacyDirectoryDto>>> GetAllPharmaciesAsync(CancellationToken ct = default)
    {
        try
        {
            // Inactive pharmacies are included because only IsDeleted is filtered; the list is
            // sorted by name.
            var list = await _ctx.Set<PharmacyDirectory>()
                .Where(p => !p.IsDeleted)
                .OrderBy(p => p.PharmacyName)
                .Select(p => new PharmacyDirectoryDto
                {
                    Id = p.Id, PharmacyName = p.PharmacyName, PharmacyCode = p.PharmacyCode,
                    Address = p.Address, Phone = p.Phone, Email = p.Email,
                    IsActive = p.IsActive, AcceptsElectronic = p.AcceptsElectronic
                })
                .ToListAsync(ct);
            return OperationResult<IEnumerable<PharmacyDirectoryDto>>.Success(list);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PharmacyDirectoryDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<PharmacyDirectoryDto>>> SearchPharmacyAsync(string query, CancellationToken ct = default)
    {
        try
        {
            var q = _ctx.Set<PharmacyDirectory>().Where(p => !p.IsDeleted);
            // A null, empty or whitespace query skips this filter and returns the same list as
            // GetAllPharmaciesAsync; otherwise a pharmacy matches when its name or code contains
            // the text, e.g. query "12" matches code "A12".
            if (!string.IsNullOrWhiteSpace(query))
                q = q.Where(p => p.PharmacyName.Contains(query) || p.PharmacyCode.Contains(query));
            var list = await q.OrderBy(p => p.PharmacyName)
                .Select(p => new PharmacyDirectoryDto
                {
                    Id = p.Id, PharmacyName = p.PharmacyName, PharmacyCode = p.PharmacyCode,
                    Address = p.Address, Phone = p.Phone, Email = p.Email,
                    IsActive = p.IsActive, AcceptsElectronic = p.AcceptsElectronic
                })
                .ToListAsync(ct);
            return OperationResult<IEnumerable<PharmacyDirectoryDto>>.Success(list);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PharmacyDirectoryDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PharmacyDirectoryDto>> CreateOrUpdatePharmacyAsync(PharmacyDirectoryCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            PharmacyDirectory entity;
            // A present Id updates an existing entry and an absent one creates a new entry; both
            // paths then copy the same seven fields from the DTO.
            if (dto.Id.HasValue)
            {
                // An unknown Id throws here and reaches the catch, so the caller gets Failure("Not
                // found") instead of the not-found error other methods add; FindAsync also returns
                // soft-deleted entries.
                entity = await _ctx.Set<PharmacyDirectory>().FindAsync(new object[] { dto.Id.Value }, ct) ?? throw new InvalidOperationException("Not found");
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else { entity = new PharmacyDirectory(); _ctx.Set<PharmacyDirectory>().Add(entity); }
            entity.PharmacyName = dto.PharmacyName; entity.PharmacyCode = dto.PharmacyCode;
            entity.Address = dto.Address; entity.Phone = dto.Phone; entity.Email = dto.Email;
            entity.IsActive = dto.IsActive; entity.AcceptsElectronic = dto.AcceptsElectronic;
            await _ctx.SaveChangesAsync(ct);
            // Built from the saved entity, so Id carries the key of the new or updated row.
            return OperationResult<PharmacyDirectoryDto>.Success(new PharmacyDirectoryDto
            {
                Id = entity.Id, PharmacyName = entity.PharmacyName, PharmacyCode = entity.PharmacyCode,
                Address = entity.Address, Phone = entity.Phone, Email = entity.Email,
                IsActive = entity.IsActive, AcceptsElectronic = entity.AcceptsElectronic
            });
        }
        catch (Exception ex) { return OperationResult<PharmacyDirectoryDto>.Failure(ex.Message); }
    }
}
