/*
 * Reads vaccination records, each with its patient, vaccine and administering employee. A
 * patient's history comes back newest first, and a check reports whether a given dose of a vaccine
 * is already recorded for that patient, optionally ignoring one record by id.
 */
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Data.Repositories;
using DbContext = Microsoft.EntityFrameworkCore.DbContext;

/// <summary>
/// Repository for <see cref="VaccinationRecord"/> data access.
/// </summary>
public class VaccinationRecordRepository : Repository<VaccinationRecord>, IVaccinationRecordRepository
{
    public VaccinationRecordRepository(DbContext context) : base(context) { }

    /// <inheritdoc/>
    public async Task<IEnumerable<VaccinationRecord>> GetRecordsByPatientAsync(
        Guid patientId,
        CancellationToken cancellationToken = default)
    {
        // Records sharing an administered date put the higher dose number first, so dose 2 comes
        // before dose 1.
        return await _dbSet
            .Include(r => r.Patient)
            .Include(r => r.Vaccine)
            .Include(r => r.AdministeredByEmployee)
            .Where(r => r.PatientId == patientId)
            .OrderByDescending(r => r.AdministeredDate)
            .ThenByDescending(r => r.DoseNumber)
            .ToListAsync(cancellationToken);
    }

    /// <inheritdoc/>
    public async Task<VaccinationRecord?> GetRecordWithDetailsAsync(
        Guid id,
        CancellationToken cancellationToken = default)
    {
        // Returns null when no record has the id.
        return await _dbSet
            .Include(r => r.Patient)
            .Include(r => r.Vaccine)
            .Include(r => r.AdministeredByEmployee)
            .FirstOrDefaultAsync(r => r.Id == id, cancellationToken);
    }

    /// <inheritdoc/>
    public async Task<bool> DoseExistsAsync(
        Guid patientId,
        Guid vaccineId,
        int doseNumber,
        Guid? excludeId = null,
        CancellationToken cancellationToken = default)
    {
        // A record counts as a match only when patient, vaccine and dose number all agree.
        var query = _dbSet.Where(r =>
            r.PatientId == patientId &&
            r.VaccineId == vaccineId &&
            r.DoseNumber == doseNumber);

        // When excludeId is given, that record is left out, so checking a record that is already
        // stored does not match against itself.
        if (excludeId.HasValue)
            query = query.Where(r => r.Id != excludeId.Value);

        // The query is built step by step and runs only here, returning true if any matching
        // record remains.
        return await query.AnyAsync(cancellationToken);
    }
}
