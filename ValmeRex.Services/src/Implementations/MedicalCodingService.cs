/*
 * Maintains searchable catalogs of ICD and CPT codes in the server database and records which of
 * those codes apply to an examination. Catalog entries and encounter codes are never removed from
 * their tables: delete methods set IsDeleted and stamp ModifiedAt, and every search or list query
 * filters those rows out. Encounter codes refer to catalog entries by IcdCodeId and CptCodeId, and
 * only GetEncounterCodesAsync turns those into readable labels. Each method returns an
 * OperationResult, turning any exception, including cancellation, into a Failure with the
 * exception message.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class MedicalCodingService : IMedicalCodingService
{
    private readonly ServerDbContext _context;

    public MedicalCodingService(ServerDbContext context)
    {
        _context = context;
    }

    public async Task<OperationResult<IEnumerable<IcdCodeDto>>> SearchIcdCodesAsync(string query, CancellationToken ct = default)
    {
        try
        {
            // Matches the text anywhere in the code or the description; rows with IsActive false
            // still match, since the flag is only passed through. No ordering is applied, so which
            // 50 rows come back when more match is left to the database.
            var list = await _context.Set<IcdCode>()
                .Where(c => !c.IsDeleted && (c.Code.Contains(query) || c.Description.Contains(query)))
                .Take(50)
                .Select(c => new IcdCodeDto { Id = c.Id, Code = c.Code, Description = c.Description, Category = c.Category, IsActive = c.IsActive })
                .ToListAsync(ct);
            return OperationResult<IEnumerable<IcdCodeDto>>.Success(list);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<IcdCodeDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<IcdCodeDto>> CreateIcdCodeAsync(IcdCodeDto dto, CancellationToken ct = default)
    {
        try
        {
            // Id is not taken from the dto; the key for the new row is read back after saving.
            var entity = new IcdCode { Code = dto.Code, Description = dto.Description, Category = dto.Category, IsActive = dto.IsActive };
            _context.Set<IcdCode>().Add(entity);
            await _context.SaveChangesAsync(ct);
            // The caller's own dto object gets the new Id and is returned, not a fresh copy.
            dto.Id = entity.Id;
            return OperationResult<IcdCodeDto>.Success(dto);
        }
        catch (Exception ex) { return OperationResult<IcdCodeDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteIcdCodeAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _context.Set<IcdCode>().FindAsync(new object[] { id }, ct);
            // A row already flagged IsDeleted is still found, so deleting twice succeeds again.
            if (entity == null) { var result = new OperationResult(); result.AddNotFoundError("IcdCode"); return result; }
            entity.IsDeleted = true;
            entity.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<CptCodeDto>>> SearchCptCodesAsync(string query, CancellationToken ct = default)
    {
        try
        {
            // Same matching and 50-row cap as the ICD search, with StandardFee added to each
            // result.
            var list = await _context.Set<CptCode>()
                .Where(c => !c.IsDeleted && (c.Code.Contains(query) || c.Description.Contains(query)))
                .Take(50)
                .Select(c => new CptCodeDto { Id = c.Id, Code = c.Code, Description = c.Description, Category = c.Category, StandardFee = c.StandardFee, IsActive = c.IsActive })
                .ToListAsync(ct);
            return OperationResult<IEnumerable<CptCodeDto>>.Success(list);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<CptCodeDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<CptCodeDto>> CreateCptCodeAsync(CptCodeDto dto, CancellationToken ct = default)
    {
        try
        {
            // StandardFee is copied as given; no range is checked here.
            var entity = new CptCode { Code = dto.Code, Description = dto.Description, Category = dto.Category, StandardFee = dto.StandardFee, IsActive = dto.IsActive };
            _context.Set<CptCode>().Add(entity);
            await _context.SaveChangesAsync(ct);
            dto.Id = entity.Id;
            return OperationResult<CptCodeDto>.Success(dto);
        }
        catch (Exception ex) { return OperationResult<CptCodeDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteCptCodeAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _context.Set<CptCode>().FindAsync(new object[] { id }, ct);
            // Soft delete: SearchCptCodesAsync stops returning the code, while nothing here
            // changes encounter codes that point to it.
            if (entity == null) { var result = new OperationResult(); result.AddNotFoundError("CptCode"); return result; }
            entity.IsDeleted = true;
            entity.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<EncounterCodeDto>>> GetEncounterCodesAsync(Guid examinationId, CancellationToken ct = default)
    {
        try
        {
            // Labels join code and description, so an ICD entry with Code "X1" and Description
            // "Sample" shows as "X1 - Sample"; a missing related code gives a null label on that
            // side.
            var list = await _context.Set<EncounterCode>()
                .Include(e => e.IcdCode)
                .Include(e => e.CptCode)
                .Where(e => e.ExaminationId == examinationId && !e.IsDeleted)
                .Select(e => new EncounterCodeDto
                {
                    Id = e.Id,
                    ExaminationId = e.ExaminationId,
                    IcdCodeId = e.IcdCodeId,
                    IcdCodeDisplay = e.IcdCode != null ? $"{e.IcdCode.Code} - {e.IcdCode.Description}" : null,
                    CptCodeId = e.CptCodeId,
                    CptCodeDisplay = e.CptCode != null ? $"{e.CptCode.Code} - {e.CptCode.Description}" : null,
                    Modifier = e.Modifier,
                    Units = e.Units,
                    Notes = e.Notes
                })
                .ToListAsync(ct);
            return OperationResult<IEnumerable<EncounterCodeDto>>.Success(list);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<EncounterCodeDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<EncounterCodeDto>> AddEncounterCodeAsync(EncounterCodeCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // IcdCodeId and CptCodeId are copied as given; neither is looked up in the catalogs
            // before saving.
            var entity = new EncounterCode
            {
                ExaminationId = dto.ExaminationId,
                IcdCodeId = dto.IcdCodeId,
                CptCodeId = dto.CptCodeId,
                Modifier = dto.Modifier,
                Units = dto.Units,
                Notes = dto.Notes
            };
            _context.Set<EncounterCode>().Add(entity);
            await _context.SaveChangesAsync(ct);
            // The result carries the ids but no IcdCodeDisplay or CptCodeDisplay; those labels
            // come only from GetEncounterCodesAsync.
            return OperationResult<EncounterCodeDto>.Success(new EncounterCodeDto
            {
                Id = entity.Id,
                ExaminationId = entity.ExaminationId,
                IcdCodeId = entity.IcdCodeId,
                CptCodeId = entity.CptCodeId,
                Modifier = entity.Modifier,
                Units = entity.Units,
                Notes = entity.Notes
            });
        }
        catch (Exception ex) { return OperationResult<EncounterCodeDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> RemoveEncounterCodeAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _context.Set<EncounterCode>().FindAsync(new object[] { id }, ct);
            if (entity == null) { var result = new OperationResult(); result.AddNotFoundError("EncounterCode"); return result; }
            // The row drops out of GetEncounterCodesAsync but stays stored with its ExaminationId.
            entity.IsDeleted = true;
            entity.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }
}
