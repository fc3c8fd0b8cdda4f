/*
 * Checks the desktop's local database lifecycle: provisioning creates an encrypted file, every
 * project service resolves in a page scope, data written offline survives a restart, and the file
 * on disk cannot be read without its key. Each test uses a fresh data directory. The memory secure
 * store holds the key, so reusing the same store instance reopens the file, while a new store
 * means a new key. The second test shows provisioning, after the key is lost, moving the file
 * aside and starting an empty cache.
 */
using System.Text;
using ValmeRex.Data.DbContext;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Sync.Client.Abstractions;
using ValmeRex.Sync.Client.Persistence;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ValmeRex.Tests.Jobs;

[Collection(ServerCollection.Name)]
public sealed class J25_DesktopDatabaseTests(ServerFixture server)
{
    [Fact]
    public async Task The_encrypted_file_is_created_and_reopened_and_the_container_resolves_every_service()
    {
        var directory = DesktopClient.NewDataDirectory();
        var store = new MemorySecureClientStore();
        Guid patientId;
        // With initialize: false the database is left unprovisioned, so the test calls
        // InitializeDatabaseAsync itself and can inspect the outcome.
        await using (var desktop = await DesktopClient.StartAsync(server, directory, store, initialize: false))
        {
            var created = await desktop.InitializeDatabaseAsync();
            Assert.Equal(ClientDatabaseProvisioningOutcome.CreatedEncrypted, created.Outcome);
            Assert.Equal(desktop.DatabasePath, created.DatabasePath);

            // Every service the desktop registers (but the web view's own) resolves in a page's scope.
            await using (var scope = desktop.Services.CreateAsyncScope())
            {
                // Open generic definitions are skipped because GetService cannot resolve them
                // without type arguments; IsProjectType keeps only service types from the
                // project's assemblies.
                foreach (var descriptor in desktop.Registrations.Where(d => !d.ServiceType.IsGenericTypeDefinition && IsProjectType(d)))
                    Assert.NotNull(scope.ServiceProvider.GetService(descriptor.ServiceType));
            }

            // The patient is created through the page's service in its own scope, and its id is
            // kept to find the row again after the restart.
            patientId = await desktop.InScopeAsync(async sp =>
            {
                var patients = sp.GetRequiredService<IPatientService>();
                var added = await patients.CreatePatientAsync(new PatientCreateUpdateDto
                {
                    Code = await patients.GetNextPatientCodeAsync(), Name = "Offline Only", BirthDate = new DateTime(1990, 3, 4)
                });
                Assert.True(added.Valid, added.GetErrorMessage());
                return added.Response!.Id;
            });
        }

        // On disk the file is ciphertext: no SQLite header, and a connection without the key cannot read it.
        var path = Path.Combine(directory, "clinic-cache.db3");
        // Sixteen bytes is the length of the plain SQLite header string compared below.
        var header = new byte[16];
        await using (var file = File.OpenRead(path))
            await file.ReadExactlyAsync(header);
        Assert.NotEqual("SQLite format 3\0", Encoding.ASCII.GetString(header));
        // The connection string carries no key, and pooling is off so disposing the connection
        // releases the file.
        await using (var plain = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString()))
        {
            await plain.OpenAsync();
            await using var probe = plain.CreateCommand();
            probe.CommandText = "SELECT COUNT(*) FROM sqlite_master;";
            // Opening succeeds; the failure shows only when the first query reads the file's
            // contents.
            await Assert.ThrowsAsync<SqliteException>(() => probe.ExecuteScalarAsync());
        }

        // The next start finds the encrypted file, opens it with the stored key and keeps its rows.
        await using (var again = await DesktopClient.StartAsync(server, directory, store, initialize: false))
        {
            Assert.Equal(ClientDatabaseProvisioningOutcome.AlreadyEncrypted, (await again.InitializeDatabaseAsync()).Outcome);
            Assert.Equal("Offline Only", await again.InScopeAsync(async sp =>
                (await sp.GetRequiredService<ClientDbContext>().Patients.IgnoreQueryFilters().SingleAsync(p => p.Id == patientId)).Name));
        }
    }

    [Fact]
    public async Task Without_its_key_the_file_does_not_open_and_provisioning_replaces_it()
    {
        var directory = DesktopClient.NewDataDirectory();
        // Starting with initialization creates the encrypted file with a key in the default store;
        // the empty block only disposes the client so the file is released.
        await using (var desktop = await DesktopClient.StartAsync(server, directory))
        {
        }
        var path = Path.Combine(directory, "clinic-cache.db3");

        // A device whose secure store lost the key gets a new key, which does not read the file.
        var otherKeys = new SecureStoreDatabaseKeyProvider(new MemorySecureClientStore());
        // A new store yields a different key, and the open fails with a SQLite error instead of
        // returning a connection.
        await Assert.ThrowsAsync<SqliteException>(() => new Sqlite3McConnectionFactory(otherKeys).OpenAsync(path));
        // Without any key nothing opens, and OpenInitialized refuses a path that was never opened with one.
        await Assert.ThrowsAsync<ClientDatabaseEncryptionUnavailableException>(() => new Sqlite3McConnectionFactory(new EmptyKeyProvider()).OpenAsync(path));
        Assert.Throws<InvalidOperationException>(() => new Sqlite3McConnectionFactory(otherKeys).OpenInitialized(path));

        // Provisioning then moves the unreadable file aside and starts a fresh encrypted cache.
        await using var replaced = await DesktopClient.StartAsync(server, directory, new MemorySecureClientStore(), initialize: false);
        Assert.Equal(ClientDatabaseProvisioningOutcome.ReplacedUnreadable, (await replaced.InitializeDatabaseAsync()).Outcome);
        // The unreadable file is kept beside the new one under a suffixed name, and exactly one
        // such file exists after one replacement.
        Assert.Single(Directory.GetFiles(directory, "clinic-cache.db3.unreadable-*"));
        // The fresh cache holds no patients, again counted past the query filters.
        Assert.Equal(0, await replaced.InScopeAsync(sp => sp.GetRequiredService<ClientDbContext>().Patients.IgnoreQueryFilters().CountAsync()));
    }

    /// <summary>
    /// Matches the service type's assembly name by prefix, ordinally, so only the project's own
    /// registrations are checked.
    /// </summary>
    private static bool IsProjectType(ServiceDescriptor descriptor) =>
        descriptor.ServiceType.Assembly.GetName().Name!.StartsWith("ValmeRex", StringComparison.Ordinal);

    /// <summary>
    /// A key provider that reports no stored key; opening with it throws
    /// ClientDatabaseEncryptionUnavailableException.
    /// </summary>
    private sealed class EmptyKeyProvider : IClientDatabaseKeyProvider
    {
        public Task<string> GetDatabaseKeyAsync(CancellationToken cancellationToken = default) => Task.FromResult(string.Empty);
        public Task<bool> HasDatabaseKeyAsync(CancellationToken cancellationToken = default) => Task.FromResult(false);
    }
}
