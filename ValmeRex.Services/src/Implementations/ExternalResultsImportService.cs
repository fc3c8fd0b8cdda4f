/*
 * Records and lists imports of external results for patients, stored as ExternalResultImport rows
 * through the EF Core context. ImportAsync stores the supplied data in one step and marks it
 * Imported, reads skip soft-deleted rows, and DeleteAsync only flags rows. Any exception is caught
 * and returned as a Failure result with its message.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class ExternalResultsImportService : IExternalResultsImportService
{
    private readonly ServerDbContext _ctx;
    public ExternalResultsImportService(ServerDbContext context) => _ctx = context;

    public async Task<OperationResult<IEnumerable<ExternalResultImportDto>>> GetAllAsync(CancellationToken ct = default)
    {
        try
        {
            // Newest imports come first, ordered by ImportDate.
            var list = await _ctx.Set<ExternalResultImport>().Where(e => !e.IsDeleted)
                .OrderByDescending(e => e.ImportDate).Select(e => MapImport(e)).ToListAsync(ct);
            return OperationResult<IEnumerable<ExternalResultImportDto>>.Success(list);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<ExternalResultImportDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ExternalResultImportDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var e = await _ctx.Set<ExternalResultImport>().FirstOrDefaultAsync(i => i.Id == id && !i.IsDeleted, ct);
            if (e == null) { var r = new OperationResult<ExternalResultImportDto>(); r.AddNotFoundError("ExternalResultImport"); return r; }
            return OperationResult<ExternalResultImportDto>.Success(MapImport(e));
        }
        catch (Exception ex) { return OperationResult<ExternalResultImportDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ExternalResultImportDto>> ImportAsync(ExternalResultImportCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // ImportedRecords is copied from TotalRecords, so every import is recorded as fully
            // imported; ImportDate is set to the current UTC time and ErrorMessage is left unset.
            var entity = new ExternalResultImport
            {
                PatientId = dto.PatientId, SourceType = dto.SourceType, SourceName = dto.SourceName,
                FileName = dto.FileName, ResultType = dto.ResultType, ResultDataJson = dto.ResultDataJson,
                TotalRecords = dto.TotalRecords, ImportedRecords = dto.TotalRecords,
                ImportDate = DateTime.UtcNow, Status = ImportStatus.Imported, Notes = dto.Notes
            };
            // Added and saved in one call; the DTO is mapped from the entity afterwards, so it
            // reflects values present after SaveChangesAsync.
            _ctx.Set<ExternalResultImport>().Add(entity);
            await _ctx.SaveChangesAsync(ct);
            return OperationResult<ExternalResultImportDto>.Success(MapImport(entity));
        }
        catch (Exception ex) { return OperationResult<ExternalResultImportDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // FindAsync ignores IsDeleted, so deleting an already deleted import still succeeds
            // and refreshes ModifiedAt.
            var e = await _ctx.Set<ExternalResultImport>().FindAsync(new object[] { id }, ct);
            if (e == null) { var r = new OperationResult(); r.AddNotFoundError("ExternalResultImport"); return r; }
            e.IsDeleted = true; e.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// ResultDataJson and Notes are stored but not copied into the DTO.
    /// </summary>
    private static ExternalResultImportDto MapImport(ExternalResultImport e) => new()
    {
        Id = e.Id, PatientId = e.PatientId, SourceType = e.SourceType, SourceName = e.SourceName,
        FileName = e.FileName, Status = e.Status, ImportDate = e.ImportDate, ResultType = e.ResultType,
        TotalRecords = e.TotalRecords, ImportedRecords = e.ImportedRecords, ErrorMessage = e.ErrorMessage
    };
}
