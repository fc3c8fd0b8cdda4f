/*
 * Stands apart from IRepository and works on string values held per string key: read the next one,
 * peek ahead by an offset that defaults to 1, or set it directly.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;

public interface IEnumerationFactoryRepository
{
    Task<string> GetNextValueAsync(string key, CancellationToken cancellationToken = default);
    Task<string> PeekNextValueAsync(string key, int offset = 1, CancellationToken cancellationToken = default);
    Task SetCurrentValueAsync(string key, string value, CancellationToken cancellationToken = default);
}
