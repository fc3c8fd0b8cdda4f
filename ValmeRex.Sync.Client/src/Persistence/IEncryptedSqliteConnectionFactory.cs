using Microsoft.Data.Sqlite;

namespace ValmeRex.Sync.Client.Persistence;

/// <summary>
/// Opens the SQLite3 Multiple Ciphers cache with the device's key. OpenAsync fetches the key and
/// validates the file; OpenInitialized reopens a path that OpenAsync has already validated, without
/// awaiting, for the scoped connection a DbContext uses.
/// </summary>
public interface IEncryptedSqliteConnectionFactory
{
    Task<SqliteConnection> OpenAsync(string databasePath, CancellationToken cancellationToken = default);
    SqliteConnection OpenInitialized(string databasePath);
}
