/*
 * Stores report layout templates in the database and decides which one is in effect for each
 * report type. Each type has a system row seeded from an embedded resource, plus optional custom
 * copies. FindCurrentAsync and SelectCurrent hold the shared rule: the newest custom default wins,
 * otherwise the system row is used. Lookups, summaries, copy creation and restore all rely on that
 * rule. System rows cannot be edited or deleted here, so edits go through
 * GetOrCreateEditableTemplateIdAsync, which clones the system row as the new custom default.
 * Before a row becomes current, ClearSiblingDefaultsAsync clears the type's other custom defaults.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Reporting.Definitions;
using ValmeRex.Reporting.DTOs;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Reporting.Internal;
using ValmeRex.Services;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Reporting.Implementations
{
    public class ReportTemplateService : IReportTemplateService
    {
        private readonly ServerDbContext _context;
        private readonly IEnumerable<IReportTemplateMetadata> _templateMetadata;

        public ReportTemplateService(ServerDbContext context, IEnumerable<IReportDefinition> definitions, IEnumerable<IParametricReportDefinition> parametricDefinitions)
        {
            _context = context;
            // Both definition kinds are merged into one list of metadata, built once. Cast throws
            // InvalidCastException if a definition does not implement IReportTemplateMetadata.
            _templateMetadata = [.. definitions.Cast<IReportTemplateMetadata>(), .. parametricDefinitions.Cast<IReportTemplateMetadata>()];
        }

        public async Task<OperationResult<IReadOnlyList<ReportTemplateDto>>> GetAllAsync(CancellationToken cancellationToken = default)
        {
            // Rows are grouped by report type, with default rows first within each type, then
            // sorted by name.
            List<ReportTemplateDto> dtos = [.. (await _context.ReportTemplates
                .AsNoTracking()
                .OrderBy(t => t.ReportType)
                .ThenByDescending(t => t.IsDefault)
                .ThenBy(t => t.Name)
                .ToListAsync(cancellationToken))
                .Select(MapToDto)];

            return OperationResult<IReadOnlyList<ReportTemplateDto>>.Success(dtos);
        }

        public async Task<OperationResult<ReportTemplateDetailDto>> GetByIdAsync(
            Guid id,
            CancellationToken cancellationToken = default)
        {
            // The query is read-only, so it is not tracked.
            ReportTemplate? template = await _context.ReportTemplates
                .AsNoTracking()
                .FirstOrDefaultAsync(t => t.Id == id, cancellationToken);

            if (template == null)
            {
                return OperationResult<ReportTemplateDetailDto>.Failure("Report template not found.");
            }

            return OperationResult<ReportTemplateDetailDto>.Success(MapToDetailDto(template));
        }

        public async Task<OperationResult<ReportTemplateDetailDto>> GetDefaultByTypeAsync(
            string reportType,
            CancellationToken cancellationToken = default)
        {
            // Despite the method name, this returns the current template: a custom default if one
            // exists, otherwise the system row.
            ReportTemplate? template = await FindCurrentAsync(
                _context.ReportTemplates.AsNoTracking(),
                reportType,
                cancellationToken);

            if (template == null)
            {
                return OperationResult<ReportTemplateDetailDto>.Failure(
                    $"No report template found for type: {reportType}");
            }

            return OperationResult<ReportTemplateDetailDto>.Success(MapToDetailDto(template));
        }

        public async Task<OperationResult<ReportTemplateDetailDto>> UpdateAsync(
            Guid id,
            ReportTemplateUpdateDto dto,
            CancellationToken cancellationToken = default)
        {
            // The query is tracked so that the field changes below are written by
            // SaveChangesAsync.
            ReportTemplate? template = await _context.ReportTemplates
                .FirstOrDefaultAsync(t => t.Id == id, cancellationToken);

            if (template == null)
            {
                return OperationResult<ReportTemplateDetailDto>.Failure("Report template not found.");
            }

            if (template.IsSystem)
            {
                return OperationResult<ReportTemplateDetailDto>.Failure(
                    "System templates cannot be edited. Duplicate the template instead.");
            }

            template.Name = dto.Name;
            template.FrxContent = dto.FrxContent;
            // Version goes up on every successful edit. The IsDefault flag is left untouched, so
            // editing a non-default copy does not make it current.
            template.Version++;
            template.ModifiedAt = DateTime.UtcNow;

            await _context.SaveChangesAsync(cancellationToken);

            return OperationResult<ReportTemplateDetailDto>.Success(MapToDetailDto(template));
        }

        public async Task<OperationResult> SetDefaultAsync(
            Guid id,
            CancellationToken cancellationToken = default)
        {
            ReportTemplate? template = await _context.ReportTemplates
                .FirstOrDefaultAsync(t => t.Id == id, cancellationToken);

            if (template == null)
            {
                return OperationResult.Failure("Report template not found.");
            }

            // The active row and the factory-default (system) row for the report may be different
            // physical rows. Clearing all other custom defaults for this report type
            // guarantees no two rows ever compete.
            await ClearSiblingDefaultsAsync(template, cancellationToken);

            // A system row becomes current just by clearing the custom defaults above, because
            // SelectCurrent falls back to it. Its own flags stay as seeding left them.
            if (!template.IsSystem)
            {
                template.IsDefault = true;
                template.ModifiedAt = DateTime.UtcNow;
            }

            // Clearing the sibling flags and setting this flag are saved in one SaveChangesAsync
            // call.
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult.Success();
        }

        /// <summary>
        /// Only flips flags on tracked rows and does not save. The caller's SaveChangesAsync
        /// persists them. System rows and the template itself are never touched.
        /// </summary>
        private async Task ClearSiblingDefaultsAsync(ReportTemplate template, CancellationToken cancellationToken)
        {
            List<ReportTemplate> siblings = await _context.ReportTemplates
                .Where(t => t.ReportType == template.ReportType && t.Id != template.Id && !t.IsSystem && t.IsDefault)
                .ToListAsync(cancellationToken);

            foreach (ReportTemplate sibling in siblings)
            {
                sibling.IsDefault = false;
            }
        }

        public async Task<OperationResult> DeleteAsync(
            Guid id,
            CancellationToken cancellationToken = default)
        {
            ReportTemplate? template = await _context.ReportTemplates
                .FirstOrDefaultAsync(t => t.Id == id, cancellationToken);

            if (template == null)
            {
                return OperationResult.Failure("Report template not found.");
            }

            // Removing a custom default makes the type fall back to its system row.
            if (template.IsSystem)
            {
                return OperationResult.Failure("System templates cannot be deleted.");
            }

            _context.ReportTemplates.Remove(template);
            await _context.SaveChangesAsync(cancellationToken);

            return OperationResult.Success();
        }

        public async Task SeedSystemTemplatesAsync(CancellationToken cancellationToken = default)
        {
            // Mark the writes below as global reference data rather than tenant edits.
            using IDisposable _ = _context.BeginGlobalSyncReferenceWrite();

            foreach (IReportTemplateMetadata metadata in _templateMetadata)
            {
                // Each definition's embedded FRX text is loaded and compared against or written
                // into that type's system row.
                string frxContent = EmbeddedTemplateLoader.LoadTemplate(metadata.TemplateResourceName);
                await EnsureSystemTemplateAsync(
                    metadata.ReportType,
                    metadata.SystemTemplateName,
                    frxContent,
                    cancellationToken);
            }
        }

        /// <summary>
        /// Works like UpdateAsync but keeps the name, and reports success with a message string
        /// instead of the template.
        /// </summary>
        public async Task<OperationResult<string>> SaveFrxAsync(Guid templateId, string frxContent,
            CancellationToken cancellationToken = default)
        {
            ReportTemplate? template = await _context.ReportTemplates
                .FirstOrDefaultAsync(t => t.Id == templateId, cancellationToken);

            if (template == null)
                return OperationResult<string>.Failure("Report template not found.");

            if (template.IsSystem)
                return OperationResult<string>.Failure(
                    "System templates cannot be edited directly. Open the template from the Report Designer page to get an editable copy.");

            template.FrxContent = frxContent;
            template.Version += 1;
            template.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(cancellationToken);

            return OperationResult<string>.Success("Template saved.");
        }

        public async Task<OperationResult<IReadOnlyList<ReportTypeSummaryDto>>> GetReportTypeSummariesAsync(
            CancellationToken cancellationToken = default)
        {
            // All templates are loaded once, and the current one per type is then chosen in
            // memory.
            List<ReportTemplate> all = await _context.ReportTemplates
                .AsNoTracking()
                .ToListAsync(cancellationToken);

            List<ReportTypeSummaryDto> summaries = [];
            foreach (IReportTemplateMetadata metadata in _templateMetadata.OrderBy(m => m.ReportType))
            {
                ReportTemplate? current = SelectCurrent(all.Where(t => t.ReportType == metadata.ReportType));
                // A known type that has no stored row yet, for example before seeding, is left out
                // of the list.
                if (current == null)
                {
                    continue;
                }

                summaries.Add(new ReportTypeSummaryDto
                {
                    ReportType = metadata.ReportType,
                    DisplayName = metadata.SystemTemplateName.StartsWith("System ", StringComparison.Ordinal)
                        ? metadata.SystemTemplateName["System ".Length..]
                        : metadata.SystemTemplateName,
                    CurrentTemplateId = current.Id,
                    IsCustomized = !current.IsSystem,
                    ModifiedAt = current.ModifiedAt ?? current.CreatedAt
                });
            }

            return OperationResult<IReadOnlyList<ReportTypeSummaryDto>>.Success(summaries);
        }

        public async Task<OperationResult<Guid>> GetOrCreateEditableTemplateIdAsync(
            string reportType,
            CancellationToken cancellationToken = default)
        {
            ReportTemplate? current = await FindCurrentAsync(
                _context.ReportTemplates, reportType, cancellationToken);

            if (current == null)
            {
                return OperationResult<Guid>.Failure($"No report template found for type: {reportType}");
            }

            // An existing custom default is already editable, so it is returned without creating a
            // copy.
            if (!current.IsSystem)
            {
                return OperationResult<Guid>.Success(current.Id);
            }

            // The copy inherits the system layout. Its name gets a suffix, e.g. "System Lab
            // Report" becomes "System Lab Report (Custom)", and it starts at version 1.
            ReportTemplate copy = new()
            {
                ReportType = current.ReportType,
                Name = $"{current.Name} (Custom)",
                FrxContent = current.FrxContent,
                IsDefault = false,
                IsSystem = false,
                Version = 1
            };

            _context.ReportTemplates.Add(copy);

            // Switching the active template is a one-default-at-a-time operation.
            await ClearSiblingDefaultsAsync(copy, cancellationToken);

            // As a custom default, the copy outranks the system row in SelectCurrent from now on.
            copy.IsDefault = true;

            await _context.SaveChangesAsync(cancellationToken);
            // The Id is read after saving, so it refers to the stored row.
            return OperationResult<Guid>.Success(copy.Id);
        }

        public async Task<OperationResult> RestoreFactoryDefaultAsync(
            string reportType,
            CancellationToken cancellationToken = default)
        {
            IReportTemplateMetadata? metadata = _templateMetadata.FirstOrDefault(m => m.ReportType == reportType);
            // Only types that have registered metadata can be restored, because the embedded
            // resource name comes from that metadata.
            if (metadata == null)
            {
                return OperationResult.Failure($"Unknown report type: {reportType}");
            }

            ReportTemplate? current = await FindCurrentAsync(_context.ReportTemplates, reportType, cancellationToken);
            if (current == null)
            {
                return OperationResult.Failure($"No report template found for type: {reportType}");
            }

            // When the system row is already current, there is nothing to restore.
            if (current.IsSystem)
            {
                return OperationResult.Success();
            }

            // The custom row is kept as the current template, and only its layout is overwritten
            // with the embedded original. Its name stays as it was and its version goes up.
            current.FrxContent = EmbeddedTemplateLoader.LoadTemplate(metadata.TemplateResourceName);
            current.Version++;
            current.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(cancellationToken);

            return OperationResult.Success();
        }

        /// <summary>
        /// The database query narrows the rows to the candidates that SelectCurrent can choose
        /// from. Taking an IQueryable lets each caller pick the tracking mode:
        /// GetDefaultByTypeAsync passes a no-tracking query, while RestoreFactoryDefaultAsync needs
        /// a tracked row because it edits it.
        /// </summary>
        private static async Task<ReportTemplate?> FindCurrentAsync(
            IQueryable<ReportTemplate> templates,
            string reportType,
            CancellationToken cancellationToken)
        {
            List<ReportTemplate> candidates = await templates
                .Where(t => t.ReportType == reportType && (t.IsSystem || t.IsDefault))
                .ToListAsync(cancellationToken);

            return SelectCurrent(candidates);
        }

        /// <summary>
        /// Among custom defaults, the newest wins, compared by ModifiedAt or by CreatedAt when the
        /// row was never modified. For example, a row modified at 10:00 loses to a row created at
        /// 11:00 and never edited. With no custom default, the first system row is returned, or
        /// null if there is none.
        /// </summary>
        private static ReportTemplate? SelectCurrent(IEnumerable<ReportTemplate> templates)
        {
            // The input is materialized so that the two searches below enumerate it only once.
            List<ReportTemplate> candidates = [.. templates];
            return candidates
                       .Where(t => !t.IsSystem && t.IsDefault)
                       .OrderByDescending(t => t.ModifiedAt ?? t.CreatedAt)
                       .FirstOrDefault()
                   ?? candidates.FirstOrDefault(t => t.IsSystem);
        }

        private async Task EnsureSystemTemplateAsync(
            string reportType,
            string name,
            string frxContent,
            CancellationToken cancellationToken)
        {
            // Ignores query filters so tenant-owned system rows are found too;
            // soft-deleted rows are excluded.
            List<ReportTemplate> existingSystemTemplates = await _context.ReportTemplates
                .IgnoreQueryFilters()
                .Where(t => t.ReportType == reportType && t.IsSystem && !t.IsDeleted)
                .ToListAsync(cancellationToken);

            // Rows with no TenantId sort first, since false orders before true, and then the
            // oldest row comes first. For example, a tenant-owned row created first and a global
            // row created later yield the global row as canonical.
            List<ReportTemplate> rows = [.. existingSystemTemplates
                .OrderBy(t => t.TenantId.HasValue)
                .ThenBy(t => t.CreatedAt)];

            if (rows.Count > 0)
            {
                ReportTemplate canonical = rows[0];

                // A system report belongs to every tenant. Clear any TenantId so normal
                // tenant-scoped discovery can find it, and soft-delete duplicate rows.
                foreach (ReportTemplate duplicate in rows.Skip(1))
                {
                    duplicate.IsDeleted = true;
                }

                // The canonical row is always reset to global and default, whatever state it was
                // in.
                canonical.TenantId = null;
                canonical.IsDefault = true;
                // The layout is replaced, and the version bumped, only when the embedded text
                // differs, so reseeding with unchanged resources leaves the version as is.
                if (canonical.FrxContent != frxContent)
                {
                    canonical.FrxContent = frxContent;
                    canonical.Version += 1;
                }

                // HasChanges covers the whole context. A save happens only if a duplicate, a flag
                // or the layout actually changed.
                if (_context.ChangeTracker.HasChanges())
                {
                    await _context.SaveChangesAsync(cancellationToken);
                }

                return;
            }

            // With no live system row, including the case where every earlier one was
            // soft-deleted, a new global default is inserted at version 1.
            _context.ReportTemplates.Add(new ReportTemplate
            {
                TenantId = null,
                ReportType = reportType,
                Name = name,
                FrxContent = frxContent,
                IsDefault = true,
                IsSystem = true,
                Version = 1
            });
            await _context.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// ModifiedAt falls back to CreatedAt, so a row that was never edited reports its creation
        /// time.
        /// </summary>
        private static ReportTemplateDto MapToDto(ReportTemplate template) => new()
        {
            Id = template.Id,
            ReportType = template.ReportType,
            Name = template.Name,
            IsDefault = template.IsDefault,
            IsSystem = template.IsSystem,
            Version = template.Version,
            CreatedAt = template.CreatedAt,
            ModifiedAt = template.ModifiedAt ?? template.CreatedAt
        };

        /// <summary>
        /// Fills the same fields as MapToDto and adds the full FRX layout text.
        /// </summary>
        private static ReportTemplateDetailDto MapToDetailDto(ReportTemplate template) => new()
        {
            Id = template.Id,
            ReportType = template.ReportType,
            Name = template.Name,
            IsDefault = template.IsDefault,
            IsSystem = template.IsSystem,
            Version = template.Version,
            CreatedAt = template.CreatedAt,
            ModifiedAt = template.ModifiedAt ?? template.CreatedAt,
            FrxContent = template.FrxContent
        };
    }
}
