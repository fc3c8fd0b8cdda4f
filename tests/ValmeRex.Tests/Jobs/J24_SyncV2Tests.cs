/*
 * Drives a desktop client against the in-process server fixture to check two-way sync of patient
 * rows. The first pass snapshots the server's data into the local encrypted cache. Later passes
 * push queued local edits and pull journaled server changes. A conflicting edit is recorded,
 * resolved for the server, then sent again when the local values are kept. Each test creates its
 * own clinic and signs in before any pass, and the helpers at the end read both sides, each call
 * in its own tenant or client scope; two helpers are internal and static so other job tests can
 * reuse them.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Sync.Client.Abstractions;
using ValmeRex.Sync.Client.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ValmeRex.Tests.Jobs;

/// <summary>
/// Joining the server collection shares one fixture with the other job tests, and xUnit runs tests
/// in the same collection one after another.
/// </summary>
[Collection(ServerCollection.Name)]
public sealed class J24_SyncV2Tests(ServerFixture server)
{
    [Fact]
    public async Task A_local_change_reaches_the_server_and_a_server_change_reaches_the_client()
    {
        var clinic = await server.CreateClinicAsync("J24 Sync V2");
        var patient = await CreateOnServerAsync(clinic, "Server Side");

        await using var desktop = await DesktopClient.StartAsync(server);
        await desktop.SignInAsync(clinic);
        var sync = desktop.Services.GetRequiredService<IClientSyncCoordinator>();

        // The first pass takes a snapshot: the server's patient is now in the encrypted file.
        var first = await sync.SyncAsync();
        Assert.True(first.Success, first.ErrorMessage);
        // Rebased marks the snapshot pass; the later pull asserts it stays false, since that pass
        // reads the journal instead.
        Assert.True(first.Rebased);
        Assert.Equal("Server Side", (await LocalAsync(desktop, patient.Id)).Name);

        // A local edit is queued in the outbox and pushed on the next pass.
        await EditLocallyAsync(desktop, patient.Id, p => p.Phone01 = "01011112222");
        // One row was edited, so one change is pending; the push below must bring the count back
        // to zero.
        Assert.Equal(1, (await sync.GetStatusAsync()).PendingChanges);
        var push = await sync.SyncAsync();
        Assert.True(push.Success, push.ErrorMessage);
        Assert.Equal(1, push.Uploaded);
        Assert.Equal(0, (await sync.GetStatusAsync()).PendingChanges);
        Assert.Equal("01011112222", (await OnServerAsync(clinic, patient.Id)).Phone01);

        // A change made on the server comes down through the journal.
        await UpdateOnServerAsync(clinic, patient.Id, "Server Renamed");
        var pull = await sync.SyncAsync();
        Assert.True(pull.Success, pull.ErrorMessage);
        Assert.False(pull.Rebased);
        // The test requires at least one downloaded change rather than exactly one, so extra
        // journal entries do not fail it.
        Assert.True(pull.Downloaded >= 1);
        var local = await LocalAsync(desktop, patient.Id);
        Assert.Equal("Server Renamed", local.Name);
        // The phone from the earlier push is still present after the pull, so the server row
        // applied locally already carried it.
        Assert.Equal("01011112222", local.Phone01);
        // The cursor marks how far the client has read the journal and must move past where the
        // push left it.
        Assert.True(pull.Cursor > push.Cursor);
    }

    [Fact]
    public async Task A_conflicting_edit_is_recorded_the_server_wins_and_keep_mine_sends_the_local_values_again()
    {
        var clinic = await server.CreateClinicAsync("J24 Conflicts");
        var patient = await CreateOnServerAsync(clinic, "Both Sides");
        await using var desktop = await DesktopClient.StartAsync(server);
        await desktop.SignInAsync(clinic);
        var sync = desktop.Services.GetRequiredService<IClientSyncCoordinator>();
        // The first pass takes the snapshot, so both sides start from the same row version.
        Assert.True((await sync.SyncAsync()).Success);

        // Both sides edit the same version of the row.
        await EditLocallyAsync(desktop, patient.Id, p => p.Name = "Local Edit");
        // The server update raises the version the local edit was based on, which is what makes
        // the next push conflict.
        await UpdateOnServerAsync(clinic, patient.Id, "Server Edit");

        var result = await sync.SyncAsync();
        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal(1, result.Conflicts);
        // The rejected change counts as a conflict, not as an upload.
        Assert.Equal(0, result.Uploaded);
        var conflict = Assert.Single(await sync.GetConflictsAsync());
        Assert.Equal(("Patient", patient.Id, SyncConflictStatus.Pending), (conflict.EntityType, conflict.EntityId, conflict.Status));
        Assert.Contains("Local Edit", conflict.LocalPayloadJson);
        Assert.Contains("Server Edit", conflict.AuthoritativePayloadJson);
        // The conflict keeps both the base version the local edit started from and the newer
        // server version it lost to.
        Assert.True(conflict.ServerVersion > conflict.ClientBaseVersion);
        // The server wins: the local row now holds the authoritative values, and the local name
        // survives only in the conflict record.
        Assert.Equal("Server Edit", (await LocalAsync(desktop, patient.Id)).Name);
        Assert.Equal("Server Edit", (await OnServerAsync(clinic, patient.Id)).Name);

        // Keeping the local values queues them on top of the server's version; the next pass applies them.
        await sync.KeepMineAsync(conflict.Id);
        // Resolving restores the local name on the row at once, before any pass runs, and removes
        // the conflict from the list.
        Assert.Equal("Local Edit", (await LocalAsync(desktop, patient.Id)).Name);
        Assert.Empty(await sync.GetConflictsAsync());
        var resend = await sync.SyncAsync();
        Assert.True(resend.Success, resend.ErrorMessage);
        // Because the resent values are based on the server's version, they upload with no new
        // conflict.
        Assert.Equal((1, 0), (resend.Uploaded, resend.Conflicts));
        Assert.Equal("Local Edit", (await OnServerAsync(clinic, patient.Id)).Name);
    }

    /// <summary>
    /// Creates a patient through the server's own IPatientService inside the clinic's tenant, using
    /// the next free code with a fixed birth date and phone, and fails the test if the service
    /// rejects it.
    /// </summary>
    internal static Task<PatientDto> CreateOnServerAsync(ClinicSession clinic, string name, ServerFixture server) =>
        server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patients = sp.GetRequiredService<IPatientService>();
            var created = await patients.CreatePatientAsync(new PatientCreateUpdateDto
            {
                Code = await patients.GetNextPatientCodeAsync(), Name = name, BirthDate = new DateTime(1980, 1, 2), Phone01 = "01000000000"
            });
            Assert.True(created.Valid, created.GetErrorMessage());
            return created.Response!;
        });

    /// <summary>
    /// Instance shortcut that passes the fixture captured by the primary constructor.
    /// </summary>
    private Task<PatientDto> CreateOnServerAsync(ClinicSession clinic, string name) => CreateOnServerAsync(clinic, name, server);

    /// <summary>
    /// Reads the current row first and sends back its code, birth date and phone, so only the name
    /// changes on the server.
    /// </summary>
    private Task UpdateOnServerAsync(ClinicSession clinic, Guid id, string name) =>
        server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patients = sp.GetRequiredService<IPatientService>();
            var current = (await patients.GetPatientByIdAsync(id)).Response!;
            var updated = await patients.UpdatePatientAsync(new PatientCreateUpdateDto
            {
                Id = id, Code = current.Code, Name = name, BirthDate = current.BirthDate, Phone01 = current.Phone01
            });
            Assert.True(updated.Valid, updated.GetErrorMessage());
        });

    /// <summary>
    /// The null-forgiving operator only silences the nullability warning, so a missing row comes
    /// back as null and fails in the caller.
    /// </summary>
    internal static Task<PatientDto> OnServerAsync(ServerFixture server, ClinicSession clinic, Guid id) =>
        server.InTenantAsync(clinic.TenantId, async sp => (await sp.GetRequiredService<IPatientService>().GetPatientByIdAsync(id)).Response!);

    private Task<PatientDto> OnServerAsync(ClinicSession clinic, Guid id) => OnServerAsync(server, clinic, id);

    /// <summary>
    /// Returns a detached copy of the local row read in its own scope, so it reflects what was
    /// saved rather than a tracked in-memory instance.
    /// </summary>
    private static Task<ValmeRex.Data.Models.Patient> LocalAsync(DesktopClient desktop, Guid id) =>
        desktop.InScopeAsync(sp => sp.GetRequiredService<ClientDbContext>().Patients.AsNoTracking().SingleAsync(p => p.Id == id));

    /// <summary>
    /// Edits the row directly through ClientDbContext rather than the service; the save alone
    /// queues the change, as the pending count after the first edit shows.
    /// </summary>
    private static Task EditLocallyAsync(DesktopClient desktop, Guid id, Action<ValmeRex.Data.Models.Patient> edit) =>
        desktop.InScopeAsync(async sp =>
        {
            var db = sp.GetRequiredService<ClientDbContext>();
            var row = await db.Patients.SingleAsync(p => p.Id == id);
            edit(row);
            return await db.SaveChangesAsync();
        });
}
