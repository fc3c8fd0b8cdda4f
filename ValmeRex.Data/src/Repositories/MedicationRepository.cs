/*
 * Queries Medication records for lookups. Only active medications are returned, each with its
 * MedicationType loaded, sorted by Name.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;
using DbContext = Microsoft.EntityFrameworkCore.DbContext;

public class MedicationRepository : Repository<Medication>, IMedicationRepository
{
    public MedicationRepository(DbContext context) : base(context)
    {
    }

    /// <summary>
    /// searchTerm is checked against both Name and GenericName through the expression built by
    /// ArabicSearch.AnyFieldContains. Inactive medications are removed before that check.
    /// </summary>
    public async Task<IEnumerable<Medication>> SearchMedicationsAsync(string searchTerm, CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Include(m => m.MedicationType)
            .Where(m => m.IsActive)
            .Where(ArabicSearch.AnyFieldContains<Medication>(searchTerm, m => m.Name, m => m.GenericName))
            .OrderBy(m => m.Name)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Inactive medications of the given type are left out, and a typeId that no medication uses
    /// gives an empty list.
    /// </summary>
    public async Task<IEnumerable<Medication>> GetMedicationsByTypeAsync(Guid typeId, CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Include(m => m.MedicationType)
            .Where(m => m.IsActive && m.MedicationTypeId == typeId)
            .OrderBy(m => m.Name)
            .ToListAsync(cancellationToken);
    }
}
