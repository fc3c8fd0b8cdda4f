/*
 * Manages recall campaigns and their patient recall rows through an EF Core context, and wraps
 * each outcome in an OperationResult. Every public method turns any exception into a Failure
 * result that carries its message, and a missing campaign into a not-found error. Campaigns are
 * soft-deleted, and the reads skip flagged rows. Recall rows are created by handing a campaign to
 * RecallPlanner.GenerateAsync together with this same context, and then committing the tracked
 * changes with one SaveChangesAsync call.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class RecallCampaignService : IRecallCampaignService
{
    private readonly ServerDbContext _ctx;

    public RecallCampaignService(ServerDbContext context) { _ctx = context; }

    /// <summary>
    /// Campaigns come back sorted by name. RecallCount is counted inside the query and includes
    /// only recalls not flagged IsDeleted.
    /// </summary>
    public async Task<OperationResult<IEnumerable<RecallCampaignDto>>> GetAllAsync(CancellationToken ct = default)
    {
        try
        {
            var data = await _ctx.Set<RecallCampaign>()
                .Where(c => !c.IsDeleted)
                .OrderBy(c => c.Name)
                .Select(c => new RecallCampaignDto
                {
                    Id = c.Id,
                    Name = c.Name,
                    Type = c.Type,
                    Description = c.Description,
                    MessageTemplate = c.MessageTemplate,
                    IsActive = c.IsActive,
                    RecallIntervalDays = c.RecallIntervalDays,
                    LastRunDate = c.LastRunDate,
                    RecallCount = c.Recalls.Count(r => !r.IsDeleted)
                })
                .ToListAsync(ct);

            return OperationResult<IEnumerable<RecallCampaignDto>>.Success(data);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<RecallCampaignDto>>.Failure(ex.Message); }
    }

    /// <summary>
    /// Unlike GetAllAsync, this does not fill RecallCount.
    /// </summary>
    public async Task<OperationResult<RecallCampaignDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var c = await _ctx.Set<RecallCampaign>().FirstOrDefaultAsync(c => c.Id == id && !c.IsDeleted, ct);
            if (c is null) { var r = new OperationResult<RecallCampaignDto>(); r.AddNotFoundError("RecallCampaign"); return r; }

            return OperationResult<RecallCampaignDto>.Success(new RecallCampaignDto
            {
                Id = c.Id,
                Name = c.Name,
                Type = c.Type,
                Description = c.Description,
                MessageTemplate = c.MessageTemplate,
                IsActive = c.IsActive,
                RecallIntervalDays = c.RecallIntervalDays,
                LastRunDate = c.LastRunDate
            });
        }
        catch (Exception ex) { return OperationResult<RecallCampaignDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<RecallCampaignDto>> CreateOrUpdateAsync(RecallCampaignCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            RecallCampaign entity;
            // A null or empty Id means create. Any other value means update an existing campaign.
            if (dto.Id.HasValue && dto.Id.Value != Guid.Empty)
            {
                // FindAsync ignores IsDeleted, so a soft-deleted campaign can still be updated.
                // The fallback instance is recognised as "not found" by its empty Id.
                entity = await _ctx.Set<RecallCampaign>().FindAsync([dto.Id.Value], ct) ?? new RecallCampaign();
                if (entity.Id == Guid.Empty)
                {
                    var err = new OperationResult<RecallCampaignDto>(); err.AddNotFoundError("RecallCampaign"); return err;
                }
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                entity = new RecallCampaign();
                _ctx.Set<RecallCampaign>().Add(entity);
            }

            // LastRunDate is not taken from the DTO, so editing a campaign keeps its last run
            // date.
            entity.Name = dto.Name;
            entity.Type = dto.Type;
            entity.Description = dto.Description;
            entity.MessageTemplate = dto.MessageTemplate;
            entity.IsActive = dto.IsActive;
            entity.RecallIntervalDays = dto.RecallIntervalDays;

            await _ctx.SaveChangesAsync(ct);

            // The returned DTO leaves out LastRunDate and RecallCount, so callers that need them
            // must reload the campaign through a read method.
            return OperationResult<RecallCampaignDto>.Success(new RecallCampaignDto
            {
                Id = entity.Id,
                Name = entity.Name,
                Type = entity.Type,
                Description = entity.Description,
                MessageTemplate = entity.MessageTemplate,
                IsActive = entity.IsActive,
                RecallIntervalDays = entity.RecallIntervalDays
            });
        }
        catch (Exception ex) { return OperationResult<RecallCampaignDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// Only the campaign is flagged as deleted. Its recall rows are not changed.
    /// </summary>
    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var c = await _ctx.Set<RecallCampaign>().FindAsync([id], ct);
            if (c is null) { var r = new OperationResult(); r.AddNotFoundError("RecallCampaign"); return r; }

            c.IsDeleted = true;
            c.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// The campaign itself is not looked up, so an unknown id gives a successful empty list rather
    /// than not-found, and the recalls of a soft-deleted campaign are still returned.
    /// </summary>
    public async Task<OperationResult<IEnumerable<PatientRecallDto>>> GetPatientRecallsAsync(Guid campaignId, CancellationToken ct = default)
    {
        try
        {
            var data = await _ctx.Set<PatientRecall>()
                .Include(r => r.Patient)
                .Where(r => r.RecallCampaignId == campaignId && !r.IsDeleted)
                .OrderBy(r => r.DueDate)
                .Select(r => new PatientRecallDto
                {
                    Id = r.Id,
                    PatientId = r.PatientId,
                    PatientName = r.Patient.Name,
                    Status = r.Status,
                    DueDate = r.DueDate,
                    SentDate = r.SentDate,
                    ContactMethod = r.ContactMethod,
                    AttemptCount = r.AttemptCount
                })
                .ToListAsync(ct);

            return OperationResult<IEnumerable<PatientRecallDto>>.Success(data);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PatientRecallDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult> GenerateRecallsAsync(Guid campaignId, CancellationToken ct = default)
    {
        try
        {
            // Unlike the update path, a soft-deleted campaign is treated here as not found.
            var campaign = await _ctx.Set<RecallCampaign>().FirstOrDefaultAsync(c => c.Id == campaignId && !c.IsDeleted, ct);
            if (campaign is null) { var r = new OperationResult(); r.AddNotFoundError("RecallCampaign"); return r; }

            // The planner is given today's local date, not UTC time. Its changes to the shared
            // context are saved only by the next line, so if the planner throws, nothing is
            // committed.
            await RecallPlanner.GenerateAsync(_ctx, campaign, DateTime.Today, ct);
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }
}
