/*
 * A care episode repository on the generic base, adding two queries that eagerly load each
 * episode's patient and invoices through Include.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;

using DbContext = Microsoft.EntityFrameworkCore.DbContext;

public class CareEpisodeRepository : Repository<CareEpisode>, ICareEpisodeRepository
{
    public CareEpisodeRepository(DbContext context) : base(context) { }

    /// <summary>
    /// Active episodes of the patient with their invoices, newest start first.
    /// </summary>
    public async Task<IEnumerable<CareEpisode>> GetActiveEpisodesByPatientAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        // The patient and Active status filters run in the database. An id with no matches yields
        // an empty list.
        return await _dbSet
            .Include(e => e.Patient)
            .Include(e => e.Invoices)
            .Where(e => e.PatientId == patientId && e.Status == CareEpisodeStatus.Active)
            .OrderByDescending(e => e.StartDate)
            .ToListAsync(cancellationToken);
    }

    public async Task<CareEpisode?> GetEpisodeWithInvoicesAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Returns null when no episode has the given id.
        return await _dbSet
            .Include(e => e.Patient)
            .Include(e => e.Invoices)
            .FirstOrDefaultAsync(e => e.Id == id, cancellationToken);
    }
}
