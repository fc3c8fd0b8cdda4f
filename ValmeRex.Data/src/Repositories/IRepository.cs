/*
 * Generic contract that every entity repository here extends; T must derive from BaseEntity, and
 * rows are addressed by a Guid id.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;

/// <summary>
/// Generic data access for one entity type. Every write saves at once.
/// </summary>
public interface IRepository<T> where T : BaseEntity
{
    /// <summary>
    /// Returns an IQueryable rather than a list, so callers can add filters, includes and ordering
    /// before anything is read.
    /// </summary>
    IQueryable<T> Query();
    Task<T?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<IEnumerable<T>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<bool> ExistsAsync(Guid id, CancellationToken cancellationToken = default);
    Task<T> AddAsync(T entity, CancellationToken cancellationToken = default);
    Task AddRangeAsync(IEnumerable<T> entities, CancellationToken cancellationToken = default);
    Task UpdateAsync(T entity, CancellationToken cancellationToken = default);
    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// The int is the count the save reports; the other writes already save on their own.
    /// </summary>
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
