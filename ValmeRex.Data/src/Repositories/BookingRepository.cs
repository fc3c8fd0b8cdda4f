/*
 * Reads bookings through the inherited entity set, each loaded with its patient, resource, doctor
 * and treatment series. Bookings can be fetched by calendar day, by patient, or singly by id, and
 * the class also works out the next queue number for a day.
 */
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Data.Repositories;
using DbContext = Microsoft.EntityFrameworkCore.DbContext;

/// <summary>
/// Repository for <see cref="Booking"/> data access.
/// </summary>
public class BookingRepository : Repository<Booking>, IBookingRepository
{
    /// <summary>
    /// Hands the context to the base repository, which declares the entity set queried below.
    /// </summary>
    public BookingRepository(DbContext context) : base(context) { }

    /// <inheritdoc/>
    public async Task<IEnumerable<Booking>> GetBookingsByDateAsync(
        DateTime date,
        CancellationToken cancellationToken = default)
    {
        // Compares only the Date part, so a booking at 14:30 matches a date argument of midnight
        // on the same day; results come in queue-number order.
        return await _dbSet
            .Include(b => b.Patient)
            .Include(b => b.Resource)
            .Include(b => b.Doctor)
            .Include(b => b.TreatmentSeries)
            .Where(b => b.Date.Date == date.Date)
            .OrderBy(b => b.Number)
            .ToListAsync(cancellationToken);
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<Booking>> GetBookingsByPatientAsync(
        Guid patientId,
        CancellationToken cancellationToken = default)
    {
        // Orders by descending date, so the patient's newest bookings come first.
        return await _dbSet
            .Include(b => b.Patient)
            .Include(b => b.Resource)
            .Include(b => b.Doctor)
            .Include(b => b.TreatmentSeries)
            .Where(b => b.PatientId == patientId)
            .OrderByDescending(b => b.Date)
            .ToListAsync(cancellationToken);
    }

    /// <inheritdoc/>
    public async Task<Booking?> GetBookingWithPatientAsync(
        Guid id,
        CancellationToken cancellationToken = default)
    {
        // The filtered include loads only the patient's conditions whose ChronicId is set, each
        // with its Chronic entity; examinations load here but not in the list queries. Returns
        // null when no booking has the id.
        return await _dbSet
            .Include(b => b.Patient).ThenInclude(p => p.Conditions.Where(c => c.ChronicId != null)).ThenInclude(c => c.Chronic)
            .Include(b => b.Examinations)
            .Include(b => b.Resource)
            .Include(b => b.Doctor)
            .Include(b => b.TreatmentSeries)
            .FirstOrDefaultAsync(b => b.Id == id, cancellationToken);
    }

    /// <inheritdoc/>
    public async Task<int> GetNextQueueNumberAsync(
        DateTime date,
        CancellationToken cancellationToken = default)
    {
        // Taking the maximum as a nullable int gives null instead of failing when the day has no
        // bookings.
        var maxNumber = await _dbSet
            .Where(b => b.Date.Date == date.Date)
            .MaxAsync(b => (int?)b.Number, cancellationToken);

        // An empty day yields 1; a day whose highest number is 7 yields 8.
        return (maxNumber ?? 0) + 1;
    }
}
