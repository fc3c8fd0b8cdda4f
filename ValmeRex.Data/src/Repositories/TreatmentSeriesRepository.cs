/*
 * Loads treatment series from the base repository's _dbSet, pulling in related data with Include.
 * It returns either one series by Id with its patient, bookings and recurring rules, or lists for
 * one patient or for Active status, newest StartDate first.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;

using ValmeRex.Data.Repositories;

namespace ValmeRex.Data.Repositories;
using DbContext = Microsoft.EntityFrameworkCore.DbContext;

public class TreatmentSeriesRepository : Repository<TreatmentSeries>, ITreatmentSeriesRepository
{
    public TreatmentSeriesRepository(DbContext context) : base(context)
    {
    }

    /// <summary>
    /// Gets a treatment series by ID with all bookings.
    /// </summary>
    public async Task<TreatmentSeries?> GetSeriesWithBookingsAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Returns null when no series matches the id. The related collections are loaded eagerly,
        // so callers can read them right away.
        return await _dbSet
            .Include(s => s.Patient)
            .Include(s => s.Bookings)
            .Include(s => s.RecurringRules)
            .FirstOrDefaultAsync(s => s.Id == id, cancellationToken);
    }

    /// <summary>
    /// Gets all treatment series for a specific patient.
    /// </summary>
    public async Task<IEnumerable<TreatmentSeries>> GetSeriesByPatientAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        // Only Patient is included here, so Bookings and RecurringRules are not loaded on these
        // results.
        return await _dbSet
            .Include(s => s.Patient)
            .Where(s => s.PatientId == patientId)
            .OrderByDescending(s => s.StartDate)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Gets all active treatment series.
    /// </summary>
    public async Task<IEnumerable<TreatmentSeries>> GetActiveSeriesAsync(CancellationToken cancellationToken = default)
    {
        // Series in any status other than Active are excluded, and Patient is the only navigation
        // loaded.
        return await _dbSet
            .Include(s => s.Patient)
            .Where(s => s.Status == TreatmentSeriesStatus.Active)
            .OrderByDescending(s => s.StartDate)
            .ToListAsync(cancellationToken);
    }
}
