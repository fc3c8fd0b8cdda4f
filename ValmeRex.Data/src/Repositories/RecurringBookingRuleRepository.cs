/*
 * Reads active recurring booking rules from the base repository's _dbSet. It returns either the
 * rules for all patients with Patient and Resource loaded, or the rules for one patient with only
 * Resource loaded.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;

using ValmeRex.Data.Repositories;

namespace ValmeRex.Data.Repositories;
using DbContext = Microsoft.EntityFrameworkCore.DbContext;

public class RecurringBookingRuleRepository : Repository<RecurringBookingRule>, IRecurringBookingRuleRepository
{
    public RecurringBookingRuleRepository(DbContext context) : base(context)
    {
    }

    public async Task<IEnumerable<RecurringBookingRule>> GetActiveRulesAsync(CancellationToken cancellationToken = default)
    {
        // No OrderBy is applied, so the rules come back in whatever order the database yields.
        return await _dbSet
            .Include(r => r.Patient)
            .Include(r => r.Resource)
            .Where(r => r.IsActive)
            .ToListAsync(cancellationToken);
    }

    public async Task<IEnumerable<RecurringBookingRule>> GetRulesByPatientAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Include(r => r.Resource)
            .Where(r => r.PatientId == patientId && r.IsActive)
            .ToListAsync(cancellationToken);
    }
}
