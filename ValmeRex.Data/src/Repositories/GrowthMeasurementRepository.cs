/*
 * Reads growth measurements from the context's set and always loads each measurement's patient
 * with it. One query lists all of a patient's measurements, and the other fetches a single
 * measurement by id.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;
using DbContext = Microsoft.EntityFrameworkCore.DbContext;

public class GrowthMeasurementRepository : Repository<GrowthMeasurement>, IGrowthMeasurementRepository
{
    public GrowthMeasurementRepository(DbContext context) : base(context) { }

    /// <summary>
    /// The newest measurement date comes first. CreatedAt breaks ties when several entries share
    /// the same date.
    /// </summary>
    public async Task<IEnumerable<GrowthMeasurement>> GetMeasurementsByPatientAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Include(m => m.Patient)
            .Where(m => m.PatientId == patientId)
            .OrderByDescending(m => m.MeasurementDate)
            .ThenByDescending(m => m.CreatedAt)
            .ToListAsync(cancellationToken);
    }

    public async Task<GrowthMeasurement?> GetMeasurementWithPatientAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Returns null when no measurement has this id. Otherwise the Patient navigation is filled
        // by the same query.
        return await _dbSet
            .Include(m => m.Patient)
            .FirstOrDefaultAsync(m => m.Id == id, cancellationToken);
    }
}
