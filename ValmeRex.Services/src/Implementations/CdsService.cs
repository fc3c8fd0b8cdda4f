/*
 * Manages clinical decision support rules and the alerts raised for patients, reading and writing
 * both through the shared ServerDbContext. Rules are listed, created, updated and soft-deleted by
 * flag. Alerts are listed per patient or across all patients in the Active status, and are moved
 * to Acknowledged or Overridden. Every public method catches any exception and returns a failed
 * OperationResult carrying its message, so callers check the result rather than catch. Both alert
 * listings are newest first and go through MapAlert, which needs the Patient navigation loaded to
 * fill the patient name.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Clinical Decision Support service.
/// </summary>
public class CdsService : ICdsService
{
    /// <summary>
    /// Context behind every query; each method saves its own changes before returning.
    /// </summary>
    private readonly ServerDbContext _context;

    public CdsService(ServerDbContext context)
    {
        _context = context;
    }

    public async Task<OperationResult<IEnumerable<CdsRuleDto>>> GetRulesAsync(
        CancellationToken ct = default)
    {
        try
        {
            // Soft-deleted rules are excluded, but inactive ones are still returned with their
            // IsActive flag, and no ordering is applied.
            var items = await _context.Set<CdsRule>()
                .Where(r => !r.IsDeleted)
                .Select(r => new CdsRuleDto
                {
                    Id = r.Id, RuleName = r.RuleName, Description = r.Description,
                    TriggerCondition = r.TriggerCondition, Severity = r.Severity,
                    AlertMessage = r.AlertMessage, RecommendedAction = r.RecommendedAction,
                    Category = r.Category, IsActive = r.IsActive
                })
                .ToListAsync(ct);
            return OperationResult<IEnumerable<CdsRuleDto>>.Success(items);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<CdsRuleDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<CdsRuleDto>> CreateOrUpdateRuleAsync(
        CdsRuleCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            CdsRule entity;
            // An Id means update and no Id means create. An Id with no matching row throws, and
            // the catch below turns that into a Failure with the message Not found rather than a
            // not-found error.
            if (dto.Id.HasValue)
            {
                entity = await _context.Set<CdsRule>().FindAsync(new object[] { dto.Id.Value }, ct)
                    ?? throw new InvalidOperationException("Not found");
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                entity = new CdsRule();
                // The new entity is added before its fields are set; the tracked instance is still
                // written with the values assigned below when SaveChangesAsync runs.
                _context.Set<CdsRule>().Add(entity);
            }
            entity.RuleName = dto.RuleName;
            entity.Description = dto.Description;
            entity.TriggerCondition = dto.TriggerCondition;
            entity.Severity = dto.Severity;
            entity.AlertMessage = dto.AlertMessage;
            entity.RecommendedAction = dto.RecommendedAction;
            entity.Category = dto.Category;
            entity.IsActive = dto.IsActive;
            await _context.SaveChangesAsync(ct);
            // Built from the entity after saving, so values set during the save, such as a
            // generated Id, appear in the returned DTO.
            return OperationResult<CdsRuleDto>.Success(new CdsRuleDto
            {
                Id = entity.Id, RuleName = entity.RuleName, Description = entity.Description,
                TriggerCondition = entity.TriggerCondition, Severity = entity.Severity,
                AlertMessage = entity.AlertMessage, RecommendedAction = entity.RecommendedAction,
                Category = entity.Category, IsActive = entity.IsActive
            });
        }
        catch (Exception ex) { return OperationResult<CdsRuleDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteRuleAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _context.Set<CdsRule>().FindAsync(new object[] { id }, ct);
            // An unknown id gives a not-found error for Rule instead of a Failure with a message.
            if (entity is null) { var r = new OperationResult(); r.AddNotFoundError("Rule"); return r; }
            // Soft delete: the row stays and only the flag and timestamp change, so GetRulesAsync
            // stops returning it.
            entity.IsDeleted = true;
            entity.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<CdsAlertDto>>> GetAlertsForPatientAsync(
        Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Include loads the patient so that MapAlert can read its Name.
            var items = await _context.Set<CdsAlert>()
                .Include(a => a.Patient)
                .Where(a => a.PatientId == patientId && !a.IsDeleted)
                .OrderByDescending(a => a.TriggeredAt)
                .Select(a => MapAlert(a))
                .ToListAsync(ct);
            return OperationResult<IEnumerable<CdsAlertDto>>.Success(items);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<CdsAlertDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<CdsAlertDto>>> GetActiveAlertsAsync(
        CancellationToken ct = default)
    {
        try
        {
            // Only Active alerts are returned, so an alert drops out of this list once
            // AcknowledgeAlertAsync has changed its status.
            var items = await _context.Set<CdsAlert>()
                .Include(a => a.Patient)
                .Where(a => a.Status == CdsAlertStatus.Active && !a.IsDeleted)
                .OrderByDescending(a => a.TriggeredAt)
                .Select(a => MapAlert(a))
                .ToListAsync(ct);
            return OperationResult<IEnumerable<CdsAlertDto>>.Success(items);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<CdsAlertDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult> AcknowledgeAlertAsync(
        Guid alertId, string? overrideReason = null, CancellationToken ct = default)
    {
        try
        {
            var entity = await _context.Set<CdsAlert>().FindAsync(new object[] { alertId }, ct);
            if (entity is null) { var r = new OperationResult(); r.AddNotFoundError("Alert"); return r; }
            // A null or empty reason marks the alert Acknowledged, and any other text, such as
            // "allergy confirmed", marks it Overridden. The reason is stored exactly as given, so
            // an empty string is kept as an empty string.
            entity.Status = string.IsNullOrEmpty(overrideReason) ? CdsAlertStatus.Acknowledged : CdsAlertStatus.Overridden;
            entity.AcknowledgedAt = DateTime.UtcNow;
            entity.OverrideReason = overrideReason;
            entity.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Shared projection for both alert listings; the null-conditional on Patient gives a null
    /// PatientName instead of throwing when the patient is not loaded.
    /// </summary>
    private static CdsAlertDto MapAlert(CdsAlert a) => new()
    {
        Id = a.Id, PatientId = a.PatientId, PatientName = a.Patient?.Name,
        Severity = a.Severity, Status = a.Status, AlertMessage = a.AlertMessage,
        TriggeredAt = a.TriggeredAt, AcknowledgedAt = a.AcknowledgedAt,
        OverrideReason = a.OverrideReason
    };
}
