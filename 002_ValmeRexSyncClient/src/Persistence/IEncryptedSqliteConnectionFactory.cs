using Microsoft.Data.Sqlite;

namespace ValmeRex.Sync.Client.Persistence;

/// <summary>
/// Opens the client cache only through SQLite3 Multiple Ciphers with the secure key; plaintext is
/// never opened.
/// </summary>
public interface IEncryptedSqliteConnectionFactory
{
    /// <summary>Opens (creating if needed) and validates the encrypted database at an absolute path.</summary>
    Task<SqliteConnection> OpenAsync(string databasePath, CancellationToken cancellationToken = default);

    /// <summary>Opens a database that has already passed <see cref="OpenAsync"/>.</summary>
    SqliteConnection OpenInitialized(string databasePath);
}
