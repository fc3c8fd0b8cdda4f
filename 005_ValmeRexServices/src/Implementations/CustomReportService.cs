using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Every public method catches all exceptions and returns them as a Failure carrying the exception
/// message. Soft-deleted reports are skipped by the list, get and run paths.
/// </summary>
public class CustomReportService : ICustomReportService
{
    private readonly ServerDbContext _ctx;
    public CustomReportService(ServerDbContext context) { _ctx = context; }

    public async Task<OperationResult<IEnumerable<CustomReportDto>>> GetAllAsync(CancellationToken ct = default)
    {
        try
        {
            // EF Core runs MapReport on the client because it sits in the final projection, so
            // full report rows are read before mapping.
            var items = await _ctx.Set<CustomReport>()
                .Where(r => !r.IsDeleted)
                .OrderBy(r => r.Name)
                .Select(r => MapReport(r))
                .ToListAsync(ct);
            return OperationResult<IEnumerable<CustomReportDto>>.Success(items);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<CustomReportDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<CustomReportDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // A soft-deleted report is reported as not found, the same as an unknown id.
            var r = await _ctx.Set<CustomReport>().FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted, ct);
            if (r is null) { var fail = new OperationResult<CustomReportDto>(); fail.AddNotFoundError("CustomReport"); return fail; }
            return OperationResult<CustomReportDto>.Success(MapReport(r));
        }
        catch (Exception ex) { return OperationResult<CustomReportDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<CustomReportDto>> CreateOrUpdateAsync(CustomReportCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            CustomReport entity;
            if (dto.Id.HasValue)
            {
                // FindAsync does not filter on IsDeleted. An unknown id throws here, and the catch
                // turns it into a plain Failure rather than a not-found error.
                entity = await _ctx.Set<CustomReport>().FindAsync(new object[] { dto.Id.Value }, ct)
                    ?? throw new InvalidOperationException("Not found");
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                entity = new CustomReport();
                // The entity is tracked before its fields are set, so the assignments below are
                // saved by the same SaveChangesAsync.
                _ctx.Set<CustomReport>().Add(entity);
            }
            entity.Name = dto.Name;
            entity.Description = dto.Description;
            entity.EntityType = dto.EntityType;
            entity.ColumnsJson = dto.ColumnsJson;
            entity.FiltersJson = dto.FiltersJson;
            entity.SortJson = dto.SortJson;
            entity.GroupByField = dto.GroupByField;
            entity.IsPublic = dto.IsPublic;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult<CustomReportDto>.Success(MapReport(entity));
        }
        catch (Exception ex) { return OperationResult<CustomReportDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<CustomReportResultDto>> RunReportAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var report = await _ctx.Set<CustomReport>().FirstOrDefaultAsync(r => r.Id == id && !r.IsDeleted, ct);
            if (report is null) { var fail = new OperationResult<CustomReportResultDto>(); fail.AddNotFoundError("CustomReport"); return fail; }
            // Running a report only stamps the run time and saves it. The returned result always
            // has no columns, no rows and a total of zero.
            report.LastRunDate = DateTime.UtcNow;
            report.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult<CustomReportResultDto>.Success(new CustomReportResultDto
            {
                ReportName = report.Name,
                Columns = new(),
                Rows = new(),
                TotalRows = 0
            });
        }
        catch (Exception ex) { return OperationResult<CustomReportResultDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var r = await _ctx.Set<CustomReport>().FindAsync(new object[] { id }, ct);
            if (r is null) { var fail = new OperationResult(); fail.AddNotFoundError("CustomReport"); return fail; }
            // This is a soft delete: the row stays but is hidden from the other reads. An
            // already-deleted id still succeeds and refreshes ModifiedAt.
            r.IsDeleted = true; r.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    private static CustomReportDto MapReport(CustomReport r) => new()
    {
        Id = r.Id, Name = r.Name, Description = r.Description, EntityType = r.EntityType,
        ColumnsJson = r.ColumnsJson, FiltersJson = r.FiltersJson, SortJson = r.SortJson,
        GroupByField = r.GroupByField, IsPublic = r.IsPublic, LastRunDate = r.LastRunDate
    };
}
