/*
 * Keeps a catalogue of lab tests and imaging studies in the injected ServerDbContext. It lists the
 * catalogue with the linked billing service's name and price, creates or updates entries after
 * name and service checks, switches entries on or off, and seeds the table from a built-in starter
 * list in English or Arabic. Each write method commits its own changes with SaveChangesAsync, so
 * the methods need no particular call order. Names are compared case-insensitively to avoid
 * duplicates. Each saved entry keeps only lab fields or only imaging fields, depending on its
 * Kind.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations
{
    /// <summary>
    /// The doctor-side laboratory and radiology catalogue, and the clinic-wide starter list
    /// that gives a new clinic labs and common scans to work from.
    /// </summary>
    public class InvestigationCatalogService : IInvestigationCatalogService
    {
        private readonly ServerDbContext _context;

        public InvestigationCatalogService(ServerDbContext context)
        {
            _context = context;
        }

        public async Task<OperationResult<List<MedicalInvestigationDto>>> GetCatalogAsync(
            CancellationToken cancellationToken = default)
        {
            // Sorting by Kind first groups the entries by kind, with names in order inside each
            // group.
            var entries = await _context.MedicalInvestigations
                .OrderBy(m => m.Kind)
                .ThenBy(m => m.Name)
                .ToListAsync(cancellationToken);

            // The entries linked to a billing service, so the list can show what is charged.
            var serviceIds = entries.Where(e => e.MedicalServiceId != null)
                .Select(e => e.MedicalServiceId!.Value).Distinct().ToList();

            // When no entry links a billing service, the second query is skipped; otherwise one
            // query loads every linked service, keyed by Id, for the lookups below.
            var services = serviceIds.Count == 0
                ? new Dictionary<Guid, MedicalService>()
                : await _context.MedicalServices.Where(s => serviceIds.Contains(s.Id))
                    .ToDictionaryAsync(s => s.Id, cancellationToken);

            return OperationResult<List<MedicalInvestigationDto>>.Success(entries.Select(e =>
            {
                var dto = ToDto(e);
                // If an entry points to a service that is not in the table, the entry is still
                // listed, but with ToDto's values for service name and price.
                if (e.MedicalServiceId is { } id && services.TryGetValue(id, out var service))
                {
                    dto.MedicalServiceName = service.Name;
                    dto.Price = service.Price;
                }
                return dto;
            }).ToList());
        }

        public async Task<OperationResult<MedicalInvestigationDto>> SaveAsync(
            MedicalInvestigationDto dto, CancellationToken cancellationToken = default)
        {
            // The trimmed name is used both for the duplicate check and for the stored value, so "
            // CBC " is saved as "CBC".
            string? name = dto.Name?.Trim();
            if (string.IsNullOrEmpty(name))
                return OperationResult<MedicalInvestigationDto>.Failure("A test or scan needs a name.");

            string lowered = name.ToLower();
            // The entry's own Id is excluded, so an existing entry can be saved again under the
            // same name or a different letter case of it.
            if (await _context.MedicalInvestigations.AnyAsync(
                    m => m.Id != dto.Id && m.Name.ToLower() == lowered, cancellationToken))
            {
                return OperationResult<MedicalInvestigationDto>.Failure(
                    "A test or scan with this name already exists.");
            }

            // Only a non-null service id is checked, so a null MedicalServiceId is accepted and
            // clears the link.
            if (dto.MedicalServiceId is { } serviceId &&
                !await _context.MedicalServices.AnyAsync(s => s.Id == serviceId, cancellationToken))
            {
                return OperationResult<MedicalInvestigationDto>.Failure("The billing service was not found.");
            }

            MedicalInvestigation? entity = null;
            // Guid.Empty means create. A non-empty Id that matches no row fails instead of
            // creating a new entry.
            if (dto.Id != Guid.Empty)
            {
                entity = await _context.MedicalInvestigations.FirstOrDefaultAsync(
                    m => m.Id == dto.Id, cancellationToken);
                if (entity == null)
                    return OperationResult<MedicalInvestigationDto>.Failure("The test or scan was not found.");
            }

            if (entity == null)
            {
                // New entries always start active. dto.IsActive is applied only when updating.
                entity = new MedicalInvestigation { Id = Guid.NewGuid(), IsActive = true };
                _context.MedicalInvestigations.Add(entity);
            }
            else
            {
                entity.IsActive = dto.IsActive;
            }

            entity.Name = name;
            entity.Kind = dto.Kind;
            entity.Category = Clean(dto.Category);
            entity.Description = Clean(dto.Description);
            entity.MedicalServiceId = dto.MedicalServiceId;
            // Zero, negative and null turnaround values are all stored as null: 0 becomes null and
            // 24 stays 24.
            entity.TurnaroundHours = dto.TurnaroundHours is > 0 ? dto.TurnaroundHours : null;

            // Any Kind other than Lab takes the imaging branch. The fields of the other kind are
            // cleared, so switching an entry's kind drops its old details.
            if (dto.Kind == InvestigationKind.Lab)
            {
                entity.Unit = Clean(dto.Unit);
                entity.ReferenceRange = Clean(dto.ReferenceRange);
                entity.SampleType = Clean(dto.SampleType);
                // A laboratory test keeps no imaging fields at all.
                entity.Modality = null;
                entity.BodyPart = null;
            }
            else
            {
                entity.Modality = dto.Modality;
                entity.BodyPart = Clean(dto.BodyPart);
                entity.Unit = null;
                entity.ReferenceRange = null;
                entity.SampleType = null;
            }

            await _context.SaveChangesAsync(cancellationToken);
            // The returned DTO has no service name or price; only GetCatalogAsync fills those.
            return OperationResult<MedicalInvestigationDto>.Success(ToDto(entity));
        }

        public async Task<OperationResult> SetActiveAsync(
            Guid id, bool active, CancellationToken cancellationToken = default)
        {
            var entry = await _context.MedicalInvestigations.FirstOrDefaultAsync(m => m.Id == id, cancellationToken);
            if (entry == null)
                return OperationResult.Failure("The test or scan was not found.");

            // If the flag already matches, nothing is written, but the call still succeeds, so
            // repeating it is harmless.
            if (entry.IsActive != active)
            {
                entry.IsActive = active;
                await _context.SaveChangesAsync(cancellationToken);
            }
            return OperationResult.Success();
        }

        public async Task<OperationResult<int>> AddStarterListAsync(
            string? language, CancellationToken cancellationToken = default)
        {
            // Any language starting with "ar" in any case, such as "ar-EG", selects Arabic; null
            // or any other value selects English.
            bool arabic = language?.StartsWith("ar", StringComparison.OrdinalIgnoreCase) == true;

            // Every existing name is loaded and normalised by trimming and lowercasing, so "CBC "
            // and "cbc" count as the same name.
            var existing = (await _context.MedicalInvestigations.Select(m => m.Name).ToListAsync(cancellationToken))
                .Select(n => n.Trim().ToLowerInvariant())
                .ToHashSet();

            int added = 0;
            foreach (var entry in InvestigationStarterList.Entries)
            {
                string name = arabic ? entry.NameAr : entry.NameEn;
                // HashSet.Add returns false for a name already present, so the entry is skipped.
                // Adding the name also stops a later starter entry with the same name from being
                // added in this run.
                if (!existing.Add(name.ToLowerInvariant())) continue;

                // Unit and ReferenceRange are not language-dependent and are copied as they are.
                // The other text fields follow the chosen language.
                _context.MedicalInvestigations.Add(new MedicalInvestigation
                {
                    Id = Guid.NewGuid(),
                    Name = name,
                    Kind = entry.Kind,
                    Category = arabic ? entry.CategoryAr : entry.CategoryEn,
                    Unit = entry.Unit,
                    ReferenceRange = entry.ReferenceRange,
                    SampleType = arabic ? entry.SampleAr : entry.SampleEn,
                    Modality = entry.Modality,
                    BodyPart = arabic ? entry.BodyPartAr : entry.BodyPartEn,
                    IsActive = true
                });
                added++;
            }

            // Saves only when something was added. A run that finds every name already present
            // still succeeds and returns 0.
            if (added > 0)
                await _context.SaveChangesAsync(cancellationToken);

            return OperationResult<int>.Success(added);
        }

        internal static MedicalInvestigationDto ToDto(MedicalInvestigation m) => new()
        {
            Id = m.Id,
            Name = m.Name,
            Description = m.Description,
            Category = m.Category,
            ReferenceRange = m.ReferenceRange,
            Kind = m.Kind,
            Unit = m.Unit,
            SampleType = m.SampleType,
            Modality = m.Modality,
            BodyPart = m.BodyPart,
            MedicalServiceId = m.MedicalServiceId,
            TurnaroundHours = m.TurnaroundHours,
            IsActive = m.IsActive
        };

        /// <summary>
        /// Blank or whitespace-only text becomes null and other text is trimmed, so "  Serum " is
        /// stored as "Serum" and "   " as null.
        /// </summary>
        private static string? Clean(string? value) =>
            string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
