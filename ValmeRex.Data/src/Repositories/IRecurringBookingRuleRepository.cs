/*
 * Declares recurring booking rule queries: the rules currently active, and all rules belonging to
 * one patient.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;

public interface IRecurringBookingRuleRepository : IRepository<RecurringBookingRule>
{
    Task<IEnumerable<RecurringBookingRule>> GetActiveRulesAsync(CancellationToken cancellationToken = default);
    Task<IEnumerable<RecurringBookingRule>> GetRulesByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
}
