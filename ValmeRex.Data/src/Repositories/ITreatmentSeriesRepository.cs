/*
 * Declares treatment series queries: one series with its bookings (or null), the series of a
 * patient, and all active series.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;

public interface ITreatmentSeriesRepository : IRepository<TreatmentSeries>
{
    Task<TreatmentSeries?> GetSeriesWithBookingsAsync(Guid id, CancellationToken cancellationToken = default);
    Task<IEnumerable<TreatmentSeries>> GetSeriesByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<IEnumerable<TreatmentSeries>> GetActiveSeriesAsync(CancellationToken cancellationToken = default);
}
