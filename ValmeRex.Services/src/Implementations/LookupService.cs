/*
 * Reads reference lists from the database context and maps each row to a DTO, covering genders,
 * blood types, chronic conditions, diagnoses, medication usages and types, and medical
 * investigations. Every method runs one query, loads the rows with ToListAsync and only then maps
 * them in memory. The returned sequence is a lazy Select over that list, so each enumeration
 * builds new DTO objects. Lists come back sorted by Name, except the lookup by ids.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class LookupService : ILookupService
{
    /// <summary>
    /// The context is only read here; no method saves changes.
    /// </summary>
    private readonly ServerDbContext _context;
    public LookupService(ServerDbContext context) { _context = context; }

    public async Task<IEnumerable<GenderDto>> GetGendersAsync(CancellationToken cancellationToken = default)
    {
        // IgnoreQueryFilters drops every global filter the context defines for this entity, so the
        // explicit IsDeleted check is what still keeps soft-deleted rows out. Removing it would
        // return them.
        var items = await _context.Genders.IgnoreQueryFilters().Where(g => !g.IsDeleted).OrderBy(g => g.Name).ToListAsync(cancellationToken);
        return items.Select(g => new GenderDto { Id = g.Id, Name = g.Name });
    }

    public async Task<IEnumerable<BloodTypeDto>> GetBloodTypesAsync(CancellationToken cancellationToken = default)
    {
        var items = await _context.BloodTypes.IgnoreQueryFilters().Where(b => !b.IsDeleted).OrderBy(b => b.Name).ToListAsync(cancellationToken);
        return items.Select(b => new BloodTypeDto { Id = b.Id, Name = b.Name });
    }

    public async Task<IEnumerable<ChronicDto>> GetChronicsAsync(CancellationToken cancellationToken = default)
    {
        var items = await _context.Chronics.IgnoreQueryFilters().Where(c => !c.IsDeleted).OrderBy(c => c.Name).ToListAsync(cancellationToken);
        return items.Select(c => new ChronicDto { Id = c.Id, Name = c.Name, Description = c.Description });
    }

    public async Task<IEnumerable<DiagnosisDto>> GetDiagnosesAsync(CancellationToken cancellationToken = default)
    {
        // There is no IgnoreQueryFilters call here, so whatever global filters the context defines
        // still apply, unlike the three lookups above.
        var items = await _context.Diagnoses.OrderBy(d => d.Name).ToListAsync(cancellationToken);
        return items.Select(d => new DiagnosisDto { Id = d.Id, Name = d.Name, Description = d.Description, IcdCode = d.IcdCode });
    }

    public async Task<IEnumerable<DiagnosisDto>> SearchDiagnosesAsync(string searchTerm, CancellationToken cancellationToken = default)
    {
        // Both the term and the columns are lowercased so the match ignores case. For example,
        // "Flu" becomes "flu" and matches a name "Influenza". Rows with a null IcdCode are matched
        // on Name alone.
        var term = searchTerm.ToLower();
        var items = await _context.Diagnoses
            .Where(d => d.Name.ToLower().Contains(term) ||
                       (d.IcdCode != null && d.IcdCode.ToLower().Contains(term)))
            .OrderBy(d => d.Name)
            .ToListAsync(cancellationToken);
        return items.Select(d => new DiagnosisDto { Id = d.Id, Name = d.Name, Description = d.Description, IcdCode = d.IcdCode });
    }

    public async Task<IEnumerable<MedicationUsageDto>> GetMedicationUsagesAsync(CancellationToken cancellationToken = default)
    {
        var items = await _context.MedicationUsages.OrderBy(m => m.Name).ToListAsync(cancellationToken);
        return items.Select(m => new MedicationUsageDto { Id = m.Id, Name = m.Name, Code = m.Code, Instructions = m.Instructions });
    }

    public async Task<IEnumerable<MedicationTypeDto>> GetMedicationTypesAsync(CancellationToken cancellationToken = default)
    {
        var items = await _context.MedicationTypes.OrderBy(m => m.Name).ToListAsync(cancellationToken);
        return items.Select(m => new MedicationTypeDto { Id = m.Id, Name = m.Name, Description = m.Description });
    }

    public async Task<IEnumerable<MedicalInvestigationDto>> GetMedicalInvestigationsAsync(CancellationToken cancellationToken = default)
    {
        // Only active investigations are listed. Inactive ones stay out of both this list and the
        // search below.
        var items = await _context.MedicalInvestigations
            .Where(m => m.IsActive)
            .OrderBy(m => m.Name)
            .ToListAsync(cancellationToken);
        // Investigation rows share their mapping with InvestigationCatalogService.ToDto.
        return items.Select(InvestigationCatalogService.ToDto);
    }

    public async Task<IEnumerable<MedicalInvestigationDto>> SearchMedicalInvestigationsAsync(
        string searchTerm, CancellationToken cancellationToken = default)
    {
        var term = searchTerm.ToLower();
        // A hit on name, category or body part is enough. A null category or body part simply does
        // not match.
        var items = await _context.MedicalInvestigations
            .Where(m => m.IsActive)
            .Where(m => m.Name.ToLower().Contains(term) ||
                        (m.Category != null && m.Category.ToLower().Contains(term)) ||
                        (m.BodyPart != null && m.BodyPart.ToLower().Contains(term)))
            .OrderBy(m => m.Name)
            .ToListAsync(cancellationToken);
        return items.Select(InvestigationCatalogService.ToDto);
    }

    public async Task<IEnumerable<MedicalInvestigationDto>> GetMedicalInvestigationsByIdsAsync(
        IReadOnlyCollection<Guid> ids, CancellationToken cancellationToken = default)
    {
        // A null or empty collection returns an empty array without touching the database.
        if (ids == null || ids.Count == 0) return Array.Empty<MedicalInvestigationDto>();
        // Duplicates are removed before the query, so ids {A, A, B} become {A, B}. This query
        // checks no IsActive flag and applies no ordering. Ids with no row are simply absent, so
        // the result can be shorter than the input.
        var wanted = ids.Distinct().ToList();
        var items = await _context.MedicalInvestigations
            .Where(m => wanted.Contains(m.Id))
            .ToListAsync(cancellationToken);
        return items.Select(InvestigationCatalogService.ToDto);
    }
}
