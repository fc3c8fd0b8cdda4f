/*
 * Declares booking queries beyond the generic repository: bookings on one date or of one patient,
 * one booking loaded with its patient (or null), and the next queue number for a date.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;

public interface IBookingRepository : IRepository<Booking>
{
    Task<IEnumerable<Booking>> GetBookingsByDateAsync(DateTime date, CancellationToken cancellationToken = default);
    Task<IEnumerable<Booking>> GetBookingsByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<Booking?> GetBookingWithPatientAsync(Guid id, CancellationToken cancellationToken = default);
    Task<int> GetNextQueueNumberAsync(DateTime date, CancellationToken cancellationToken = default);
}
