/*
 * Declares vaccine queries: the active vaccines, all vaccines with their schedules, and one
 * vaccine by id with its schedules, or null.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;

public interface IVaccineRepository : IRepository<Vaccine>
{
    Task<IEnumerable<Vaccine>> GetActiveVaccinesAsync(CancellationToken cancellationToken = default);
    Task<IEnumerable<Vaccine>> GetAllWithSchedulesAsync(CancellationToken cancellationToken = default);
    Task<Vaccine?> GetWithSchedulesAsync(Guid id, CancellationToken cancellationToken = default);
}
