/*
 * Serves a clinic's prescription templates: it lists the shared templates together with the
 * caller's own, validates and saves one template with its ordered medication rows, and deletes one
 * template with its rows. Saving and listing both finish through ToDtosAsync, which joins the
 * stored rows with medication and usage names looked up in separate queries. Each write checks
 * ownership on both the stored template and the requested owner, then rewrites all rows through
 * DeleteItemsAsync. Every public method turns an exception into a failed OperationResult that
 * carries its message instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Browses, saves and deletes the reusable prescription templates.
/// </summary>
/// <remarks>
/// <para>
/// A template that belongs to no user is shared with the whole clinic and only an
/// administrator may create, change or remove one. Every other template belongs to a
/// single doctor and is that doctor's alone, so a doctor can never browse, change or
/// remove a template he did not create himself.
/// </para>
/// <para>
/// Each write replaces a template's rows rather than diffing them, because the rows are
/// a short sorted list that is always edited as a whole.
/// </para>
/// </remarks>
public class PrescriptionTemplateService : IPrescriptionTemplateService
{
    /// <summary>
    /// Templates own their items through PrescriptionTemplateId; medications and usages are only
    /// read here, to supply names.
    /// </summary>
    private readonly IRepository<PrescriptionTemplate> templates;
    private readonly IRepository<PrescriptionTemplateItem> items;
    private readonly IRepository<Medication> medications;
    private readonly IRepository<MedicationUsage> usages;

    /// <summary>
    /// NotFound is also returned when the template belongs to another doctor, so the caller cannot
    /// tell that case from a missing one.
    /// </summary>
    private const string NotFound = "Template not found.";
    private const string SharedOnlyForAdministrators
        = "Only a clinic administrator can change shared templates.";

    public PrescriptionTemplateService(
        IRepository<PrescriptionTemplate> templates,
        IRepository<PrescriptionTemplateItem> items,
        IRepository<Medication> medications,
        IRepository<MedicationUsage> usages)
    {
        this.templates = templates;
        this.items = items;
        this.medications = medications;
        this.usages = usages;
    }

    public async Task<OperationResult<List<PrescriptionTemplateDto>>> GetTemplatesAsync(
        Guid? userId, CancellationToken cancellationToken = default)
    {
        try
        {
            // With a null userId the second test matches only ownerless rows, so an anonymous
            // caller sees just the shared templates.
            var found = await templates.Query().AsNoTracking()
                .Where(t => t.UserId == null || t.UserId == userId)
                .ToListAsync(cancellationToken);

            // The doctor's own templates lead the list; within each group the names are
            // sorted by the current culture, ignoring case.
            return OperationResult<List<PrescriptionTemplateDto>>.Success(
                (await ToDtosAsync(found, cancellationToken))
                .OrderByDescending(t => t.IsPersonal)
                .ThenBy(t => t.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToList());
        }
        catch (Exception ex)
        {
            return OperationResult<List<PrescriptionTemplateDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<PrescriptionTemplateDto>> SaveTemplateAsync(
        PrescriptionTemplateDto dto, Guid? userId, bool canManageShared,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // A null name becomes empty and fails the first check. The length limit applies after
            // trimming, so 100 letters padded with spaces still pass.
            var name = dto.Name?.Trim() ?? string.Empty;
            if (name.Length == 0)
                return OperationResult<PrescriptionTemplateDto>.Failure("Enter a name for the template.");
            if (name.Length > 100)
                return OperationResult<PrescriptionTemplateDto>.Failure("The template name is too long.");

            // Rows with no medication chosen are blank lines and are dropped without notice; the
            // save fails only if every row is blank.
            var entered = dto.Items.Where(i => i.MedicationId != Guid.Empty).ToList();
            if (entered.Count == 0)
                return OperationResult<PrescriptionTemplateDto>.Failure(
                    "Add at least one medication to the template.");

            if (dto.IsPersonal && userId is null)
                return OperationResult<PrescriptionTemplateDto>.Failure(
                    "Sign in to keep your own templates.");
            if (!dto.IsPersonal && !canManageShared)
                return OperationResult<PrescriptionTemplateDto>.Failure(SharedOnlyForAdministrators);

            // The requested owner is the caller for a personal template and nobody for a shared
            // one. On an edit this can move a template between the two kinds, which the checks
            // above and below guard from both sides.
            var ownerId = dto.IsPersonal ? userId : null;

            PrescriptionTemplate? template = null;
            if (dto.Id.HasValue)
            {
                var id = dto.Id.Value;
                // Loaded with tracking because it is modified and passed to UpdateAsync below.
                template = await templates.Query().FirstOrDefaultAsync(t => t.Id == id, cancellationToken);
                if (template is null || (template.UserId is not null && template.UserId != userId))
                    return OperationResult<PrescriptionTemplateDto>.Failure(NotFound);

                // A shared template may only be changed by a clinic administrator, whoever
                // asks for the change.
                if (template.UserId is null && !canManageShared)
                    return OperationResult<PrescriptionTemplateDto>.Failure(
                        SharedOnlyForAdministrators);
            }

            // Names with the same owner are pulled into memory and compared with the same
            // culture-aware, case-insensitive comparer used to sort the list, so "Flu" and "flu"
            // clash. On an edit the template's own id is excluded. For a new template dto.Id is
            // null, so the lifted comparison is true for every row and nothing is excluded.
            var clash = (await templates.Query().AsNoTracking()
                    .Where(t => t.UserId == ownerId && t.Id != dto.Id)
                    .Select(t => t.Name)
                    .ToListAsync(cancellationToken))
                .Contains(name, StringComparer.CurrentCultureIgnoreCase);
            if (clash)
                return OperationResult<PrescriptionTemplateDto>.Failure(
                    "A template with this name already exists.");

            if (template is null)
            {
                template = new PrescriptionTemplate { Name = name, UserId = ownerId };
                await templates.AddAsync(template, cancellationToken);
            }
            else
            {
                template.Name = name;
                template.UserId = ownerId;
                await templates.UpdateAsync(template, cancellationToken);

                // The old rows are removed after the template row is updated, and the current rows
                // are then written afresh below.
                await DeleteItemsAsync(template.Id, cancellationToken);
            }

            // SortOrder follows the filtered list, so rows A, blank, B are stored as A at 0 and B
            // at 1. Duration is clamped, so 0 is stored as 1 and 400 as 365. Blank notes are
            // stored as null.
            for (var position = 0; position < entered.Count; position++)
            {
                var row = entered[position];
                await items.AddAsync(new PrescriptionTemplateItem
                {
                    PrescriptionTemplateId = template.Id,
                    MedicationId = row.MedicationId,
                    MedicationUsageId = row.MedicationUsageId,
                    Duration = Math.Clamp(row.Duration, 1, 365),
                    Notes = string.IsNullOrWhiteSpace(row.Notes) ? null : row.Notes.Trim(),
                    SortOrder = position,
                }, cancellationToken);
            }

            // Reloads through ToDtosAsync so the returned template carries medication and usage
            // names, in the same shape the list returns.
            return OperationResult<PrescriptionTemplateDto>.Success(
                (await ToDtosAsync(new List<PrescriptionTemplate> { template }, cancellationToken))
                .Single());
        }
        catch (Exception ex)
        {
            return OperationResult<PrescriptionTemplateDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteTemplateAsync(
        Guid id, Guid? userId, bool canManageShared, CancellationToken cancellationToken = default)
    {
        try
        {
            // Read without tracking because only its owner is checked; the delete itself goes by
            // id.
            var template = await templates.Query().AsNoTracking()
                .FirstOrDefaultAsync(t => t.Id == id, cancellationToken);
            if (template is null || (template.UserId is not null && template.UserId != userId))
                return OperationResult.Failure(NotFound);

            if (template.UserId is null && !canManageShared)
                return OperationResult.Failure(SharedOnlyForAdministrators);

            // The rows go first so that no item is left referring to a template that is already
            // gone.
            await DeleteItemsAsync(id, cancellationToken);
            await templates.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    private async Task DeleteItemsAsync(Guid templateId, CancellationToken cancellationToken)
    {
        // Collects the ids first and then deletes each row through the repository, one call per
        // row. A template with no rows deletes nothing.
        var ids = await items.Query().AsNoTracking()
            .Where(i => i.PrescriptionTemplateId == templateId)
            .Select(i => i.Id)
            .ToListAsync(cancellationToken);

        foreach (var itemId in ids)
            await items.DeleteAsync(itemId, cancellationToken);
    }

    /// <summary>
    /// Shapes the rows for the screen, naming each medication and the way it is taken.
    /// A medication that is no longer active or a way that has since been removed still
    /// yields a usable row, only without a name.
    /// </summary>
    private async Task<List<PrescriptionTemplateDto>> ToDtosAsync(
        List<PrescriptionTemplate> found, CancellationToken cancellationToken)
    {
        // One query each for rows, medication names and usage names serves any number of
        // templates, rather than one set of queries per template.
        var templateIds = found.Select(t => t.Id).ToList();
        // Rows are ordered before grouping, and ToLookup keeps that order within each template, so
        // items come back in their saved sequence.
        var rows = await items.Query().AsNoTracking()
            .Where(i => templateIds.Contains(i.PrescriptionTemplateId))
            .OrderBy(i => i.SortOrder)
            .ToListAsync(cancellationToken);

        var medicationIds = rows.Select(i => i.MedicationId).Distinct().ToList();
        // Only active medications get a name. A row whose medication was deactivated keeps its
        // MedicationId but shows a null name.
        var medicationNames = await medications.Query().AsNoTracking()
            .Where(m => medicationIds.Contains(m.Id) && m.IsActive)
            .Select(m => new { m.Id, m.Name })
            .ToDictionaryAsync(m => m.Id, m => m.Name, cancellationToken);

        var usageIds = rows.Where(i => i.MedicationUsageId is not null)
            .Select(i => i.MedicationUsageId!.Value).Distinct().ToList();
        var usageNames = await usages.Query().AsNoTracking()
            .Where(u => usageIds.Contains(u.Id))
            .Select(u => new { u.Id, u.Name })
            .ToDictionaryAsync(u => u.Id, u => u.Name, cancellationToken);

        var byTemplate = rows.ToLookup(i => i.PrescriptionTemplateId);
        // A template without rows gets an empty Items list, because a lookup returns an empty
        // group for a missing key. IsPersonal is derived from UserId having a value. A usage id
        // whose usage is no longer found is reported as null along with its name, so that row
        // carries no usage.
        return found.Select(t => new PrescriptionTemplateDto
        {
            Id = t.Id,
            Name = t.Name,
            IsPersonal = t.UserId is not null,
            Items = byTemplate[t.Id].Select(i => new PrescriptionTemplateItemDto
            {
                MedicationId = i.MedicationId,
                MedicationUsageId = i.MedicationUsageId.HasValue
                    && usageNames.ContainsKey(i.MedicationUsageId.Value)
                    ? i.MedicationUsageId.Value : null,
                Duration = i.Duration,
                Notes = i.Notes,
                MedicationName = medicationNames.GetValueOrDefault(i.MedicationId),
                MedicationUsageName = i.MedicationUsageId is Guid usage
                    ? usageNames.GetValueOrDefault(usage) : null,
            }).ToList(),
        }).ToList();
    }
}
