/*
 * Loads Examination records through EF Core together with related booking, patient, prescription,
 * diagnosis, investigation and ICD code data. It serves a single examination lookup, a patient's
 * history, a date window and a filtered visit list. Each method starts from the inherited _dbSet,
 * chains its Include paths, applies filters and awaits the result; the list methods return
 * examinations newest first.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;
using DbContext = Microsoft.EntityFrameworkCore.DbContext;

public class ExaminationRepository : Repository<Examination>, IExaminationRepository
{
    public ExaminationRepository(DbContext context) : base(context)
    {
    }

    /// <summary>
    /// Returns null when no examination has this id. Prescriptions is included twice because each
    /// ThenInclude follows only one path from its Include; EF Core merges the repeated Include, so
    /// both Medication and MedicationUsage are loaded onto the same prescriptions.
    /// </summary>
    public async Task<Examination?> GetExaminationWithDetailsAsync(Guid id, CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Include(e => e.Booking)
                .ThenInclude(b => b!.Patient)
            .Include(e => e.Prescriptions)
                .ThenInclude(p => p.Medication)
            .Include(e => e.Prescriptions)
                .ThenInclude(p => p.MedicationUsage)
            .Include(e => e.Diagnoses)
                .ThenInclude(d => d.Diagnosis)
            .Include(e => e.Investigations)
                .ThenInclude(i => i.Investigation)
            .Include(e => e.IcdCodes)
                .ThenInclude(ic => ic.IcdCode)
            .Include(e => e.VisitInBodies)
            .FirstOrDefaultAsync(e => e.Id == id, cancellationToken);
    }

    /// <summary>
    /// AsSplitQuery makes EF Core load the included collections in separate SQL queries rather than
    /// one join whose rows multiply with every diagnosis, prescription and code. Examinations
    /// without a booking never match, because the patient is reached only through Booking.
    /// </summary>
    public async Task<IEnumerable<Examination>> GetExaminationsByPatientAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Include(e => e.Booking)
            .Include(e => e.Diagnoses)
                .ThenInclude(d => d.Diagnosis)
            .Include(e => e.Prescriptions)
                .ThenInclude(p => p.Medication)
            .Include(e => e.Prescriptions)
                .ThenInclude(p => p.MedicationUsage)
            .Include(e => e.Investigations)
                .ThenInclude(i => i.Investigation)
            .Include(e => e.IcdCodes)
                .ThenInclude(ic => ic.IcdCode)
            .AsSplitQuery()
            .Where(e => e.Booking != null && e.Booking.PatientId == patientId)
            .OrderByDescending(e => e.Date)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Both bounds are inclusive. If endDate is set to midnight, an examination later that same day
    /// falls outside the range.
    /// </summary>
    public async Task<IEnumerable<Examination>> GetExaminationsByDateRangeAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Include(e => e.Booking)
                .ThenInclude(b => b!.Patient)
            .Where(e => e.Date >= startDate && e.Date <= endDate)
            .OrderByDescending(e => e.Date)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Each filter is added only when its argument is set. Passing null for every filter and a
    /// blank searchTerm returns all examinations, newest first.
    /// </summary>
    public async Task<IEnumerable<Examination>> GetVisitsAsync(
        DateTime? fromDate,
        DateTime? toDate,
        Guid? patientId,
        Guid? employeeId,
        string? searchTerm,
        CancellationToken cancellationToken = default)
    {
        IQueryable<Examination> query = _dbSet
            .Include(e => e.Booking)
                .ThenInclude(b => b!.Patient)
            .Include(e => e.Diagnoses)
                .ThenInclude(d => d.Diagnosis)
            .Include(e => e.Prescriptions);

        if (fromDate.HasValue)
        {
            query = query.Where(e => e.Date >= fromDate.Value);
        }

        if (toDate.HasValue)
        {
            query = query.Where(e => e.Date <= toDate.Value);
        }

        if (patientId.HasValue)
        {
            query = query.Where(e => e.Booking != null && e.Booking.PatientId == patientId.Value);
        }

        if (employeeId.HasValue)
        {
            query = query.Where(e => e.EmployeeId == employeeId.Value);
        }

        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            // The null checks are applied first so that the name selector only sees examinations
            // that have both a Booking and a Patient. That selector dereferences both with the
            // null-forgiving operator.
            query = query.Where(e => e.Booking != null && e.Booking.Patient != null)
                .Where(ArabicSearch.AnyFieldContains<Examination>(searchTerm, e => e.Booking!.Patient!.Name));
        }

        return await query
            .OrderByDescending(e => e.Date)
            .ToListAsync(cancellationToken);
    }
}
