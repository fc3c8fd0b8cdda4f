/*
 * Runs Entity Framework queries over patients through the base repository's _dbSet. Reads either
 * load patients with their chronic conditions and gender and blood-type lookups, or filter them by
 * text or phone digits. The text search combines ArabicSearch predicates, while the phone lookup
 * matches digits written in any of three digit scripts across the three phone columns. Code and
 * name checks test for duplicates, optionally ignoring one patient Id.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;
using DbContext = Microsoft.EntityFrameworkCore.DbContext;

public class PatientRepository : Repository<Patient>, IPatientRepository
{
    public PatientRepository(DbContext context) : base(context) { }

    public async Task<Patient?> GetPatientWithChronicsAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // The filtered Include fills Conditions only with rows whose ChronicId is set, so other
        // conditions are missing from the loaded patient.
        return await _dbSet
            .Include(p => p.Conditions.Where(c => c.ChronicId != null))
                .ThenInclude(c => c.Chronic)
            .Include(p => p.Gender)
            .Include(p => p.BloodType)
            .FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
    }

    public async Task<IEnumerable<Patient>> GetAllPatientsWithChronicsAsync(CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Include(p => p.Conditions.Where(c => c.ChronicId != null))
                .ThenInclude(c => c.Chronic)
            .Include(p => p.Gender)
            .Include(p => p.BloodType)
            .OrderBy(p => p.Name)
            .ToListAsync(cancellationToken);
    }

    public async Task<IEnumerable<Patient>> SearchPatientsAsync(string searchTerm, CancellationToken cancellationToken = default)
    {
        var filter = ArabicSearch.Or<Patient>(
            ArabicSearch.AnyFieldContains<Patient>(searchTerm,
                p => p.Name, p => p.Code, p => p.Address),
            ArabicSearch.AnyPhoneContains<Patient>(searchTerm, p => p.Phone01));

        return await _dbSet
            .Include(p => p.Gender)
            .Include(p => p.BloodType)
            .Where(filter)
            .OrderBy(p => p.Name)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Patient>> FindPatientsByPhoneDigitsAsync(
        string digits,
        int maxResults,
        CancellationToken cancellationToken = default)
    {
        // Requires at least one digit, and only '0' to '9'.
        if (string.IsNullOrEmpty(digits) || !digits.All(char.IsAsciiDigit))
        {
            throw new ArgumentException("Only ASCII digits can be searched.", nameof(digits));
        }
        ArgumentOutOfRangeException.ThrowIfLessThan(maxResults, 1);

        // The same digits are rendered in ASCII, Arabic-Indic (U+0660 base) and Extended
        // Arabic-Indic (U+06F0 base), so a phone stored in any one script matches. A number that
        // mixes scripts matches none of the patterns.
        var ascii = PhoneDigitPattern(digits, '0');
        var arabicIndic = PhoneDigitPattern(digits, '\u0660');
        var easternArabicIndic = PhoneDigitPattern(digits, '\u06F0');

        // Tracking is off for this read-only lookup. Results are sorted by name before the limit,
        // so the first maxResults names alphabetically are kept.
        var patients = await _dbSet
            .AsNoTracking()
            .Where(p =>
                (p.Phone01 != null && (
                    EF.Functions.Like(p.Phone01, ascii) ||
                    EF.Functions.Like(p.Phone01, arabicIndic) ||
                    EF.Functions.Like(p.Phone01, easternArabicIndic))) ||
                (p.Phone02 != null && (
                    EF.Functions.Like(p.Phone02, ascii) ||
                    EF.Functions.Like(p.Phone02, arabicIndic) ||
                    EF.Functions.Like(p.Phone02, easternArabicIndic))) ||
                (p.Phone03 != null && (
                    EF.Functions.Like(p.Phone03, ascii) ||
                    EF.Functions.Like(p.Phone03, arabicIndic) ||
                    EF.Functions.Like(p.Phone03, easternArabicIndic))))
            .OrderBy(p => p.Name)
            .Take(maxResults)
            .ToListAsync(cancellationToken);

        return patients;
    }

    /// <summary>
    /// Each digit is shifted from the given zero character, with '%' placed between and around the
    /// digits. For example, "12" with '0' gives "%1%2%", which also matches "1-2" or "51 32".
    /// </summary>
    private static string PhoneDigitPattern(string digits, char zero)
        => "%" + string.Join('%', digits.Select(digit => (char)(zero + (digit - '0')))) + "%";

    public async Task<bool> PatientCodeExistsAsync(string code, Guid? excludeId = null, CancellationToken cancellationToken = default)
    {
        var query = _dbSet.Where(p => p.Code == code);
        // Without this filter, a patient being checked against itself would count as a duplicate.
        if (excludeId.HasValue)
        {
            query = query.Where(p => p.Id != excludeId.Value);
        }
        return await query.AnyAsync(cancellationToken);
    }

    public async Task<bool> PatientNameExistsAsync(string name, Guid? excludeId = null, CancellationToken cancellationToken = default)
    {
        // Case is ignored and the argument is trimmed, but the stored name is not, so a stored
        // name with surrounding spaces does not match.
        var query = _dbSet.Where(p => p.Name.ToLower() == name.ToLower().Trim());
        if (excludeId.HasValue)
        {
            query = query.Where(p => p.Id != excludeId.Value);
        }
        return await query.AnyAsync(cancellationToken);
    }
}
