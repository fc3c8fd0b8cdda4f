/*
 * Manages queue display configurations, which are rows naming a display, an optional linked
 * resource and announcement and call settings, through the shared ServerDbContext. GetConfigsAsync
 * lists active rows by SortOrder. CreateOrUpdateConfigAsync both inserts and edits, depending on
 * whether the dto has an Id. DeleteConfigAsync only flags rows as IsDeleted. All exceptions,
 * including cancellation, are caught and returned as failed OperationResults carrying the
 * exception message.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class QueueDisplayService : IQueueDisplayService
{
    private readonly ServerDbContext _context;

    public QueueDisplayService(ServerDbContext context)
    {
        _context = context;
    }

    public async Task<OperationResult<IEnumerable<QueueDisplayConfigDto>>> GetConfigsAsync(CancellationToken ct = default)
    {
        try
        {
            // The projection is written inline so that it is translated to SQL; ResourceName is
            // null when the config has no linked resource.
            var configs = await _context.Set<QueueDisplayConfig>()
                .Include(c => c.Resource)
                .Where(c => !c.IsDeleted)
                .OrderBy(c => c.SortOrder)
                .Select(c => new QueueDisplayConfigDto
                {
                    Id = c.Id,
                    DisplayName = c.DisplayName,
                    ResourceId = c.ResourceId,
                    ResourceName = c.Resource != null ? c.Resource.Name : null,
                    ShowEstimatedWait = c.ShowEstimatedWait,
                    AutoCallEnabled = c.AutoCallEnabled,
                    AnnouncementText = c.AnnouncementText,
                    SortOrder = c.SortOrder
                })
                .ToListAsync(ct);

            return OperationResult<IEnumerable<QueueDisplayConfigDto>>.Success(configs);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<QueueDisplayConfigDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<QueueDisplayConfigDto>> CreateOrUpdateConfigAsync(QueueDisplayConfigCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            QueueDisplayConfig entity;
            // A dto with an Id edits that row; without an Id a new row is added. An unknown Id
            // throws, and the catch below turns that into a Failure with the message "Config not
            // found" rather than a not-found error.
            if (dto.Id.HasValue)
            {
                entity = await _context.Set<QueueDisplayConfig>().FindAsync(new object[] { dto.Id.Value }, ct)
                    ?? throw new InvalidOperationException("Config not found");
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                entity = new QueueDisplayConfig();
                // The entity is tracked as Added before its fields are assigned; the values set
                // below are still inserted at SaveChangesAsync.
                _context.Set<QueueDisplayConfig>().Add(entity);
            }

            entity.DisplayName = dto.DisplayName;
            entity.ResourceId = dto.ResourceId;
            entity.ShowEstimatedWait = dto.ShowEstimatedWait;
            entity.AutoCallEnabled = dto.AutoCallEnabled;
            entity.AnnouncementText = dto.AnnouncementText;
            entity.SortOrder = dto.SortOrder;

            await _context.SaveChangesAsync(ct);

            // The dto is built from the saved entity without loading Resource, so ResourceName
            // keeps its default here; GetConfigsAsync is the path that fills it.
            return OperationResult<QueueDisplayConfigDto>.Success(new QueueDisplayConfigDto
            {
                Id = entity.Id,
                DisplayName = entity.DisplayName,
                ResourceId = entity.ResourceId,
                ShowEstimatedWait = entity.ShowEstimatedWait,
                AutoCallEnabled = entity.AutoCallEnabled,
                AnnouncementText = entity.AnnouncementText,
                SortOrder = entity.SortOrder
            });
        }
        catch (Exception ex) { return OperationResult<QueueDisplayConfigDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteConfigAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // Only the key is checked, not IsDeleted, so a config that is already deleted is found
            // and its ModifiedAt is updated again.
            var entity = await _context.Set<QueueDisplayConfig>().FindAsync(new object[] { id }, ct);
            if (entity == null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("Config");
                return notFound;
            }

            entity.IsDeleted = true;
            entity.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }
}
