/*
 * Exercises offline editing on the desktop client. Patient saves through the page's
 * IPatientService land in the local cache and in an outbox, then reach the server on an explicit
 * sync or on a pass the background runtime runs by itself. Two tests sign in directly and call
 * SyncAsync. Two go through the host session bridge or a restart with a cached session and poll
 * the server until the runtime has pushed the save. The last test checks that the outbox folds
 * several edits of one row into one change and drops a row deleted before it was sent.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Sync.Client;
using ValmeRex.Sync.Client.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ValmeRex.Tests.Jobs;

[Collection(ServerCollection.Name)]
public sealed class J26_OfflineWorkTests(ServerFixture server)
{
    [Fact]
    public async Task A_patient_added_offline_enters_the_outbox_and_syncs_to_the_server()
    {
        var clinic = await server.CreateClinicAsync("J26 Offline Work");
        await using var desktop = await DesktopClient.StartAsync(server);
        await desktop.SignInAsync(clinic);
        var sync = desktop.Services.GetRequiredService<IClientSyncCoordinator>();
        // An initial pass empties the outbox, so the later count covers only this save.
        Assert.True((await sync.SyncAsync()).Success);

        // The page's IPatientService is the offline PatientService over the encrypted ClientDbContext.
        var patient = await desktop.InScopeAsync(async sp =>
        {
            var patients = sp.GetRequiredService<IPatientService>();
            var added = await patients.CreatePatientAsync(new PatientCreateUpdateDto
            {
                Code = await patients.GetNextPatientCodeAsync(), Name = "Offline Patient", BirthDate = new DateTime(1975, 6, 7), Phone01 = "01234567890"
            });
            Assert.True(added.Valid, added.GetErrorMessage());
            // The search runs against the local cache, so the new row is found before any sync.
            Assert.Contains((await patients.SearchPatientsAsync("Offline")).Response!, p => p.Id == added.Response!.Id);
            return added.Response!;
        });
        // Null on the server shows the save stayed local until the pass below.
        Assert.Null(await server.InTenantAsync(clinic.TenantId, async sp => (await sp.GetRequiredService<IPatientService>().GetPatientByIdAsync(patient.Id)).Response));
        Assert.Equal(1, (await sync.GetStatusAsync()).PendingChanges);

        var result = await sync.SyncAsync();
        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal(1, result.Uploaded);
        Assert.Equal(0, (await sync.GetStatusAsync()).PendingChanges);
        var onServer = await J24_SyncV2Tests.OnServerAsync(server, clinic, patient.Id);
        // The code chosen locally by GetNextPatientCodeAsync arrives unchanged on the server.
        Assert.Equal(("Offline Patient", "01234567890", patient.Code), (onServer.Name, onServer.Phone01, onServer.Code));
    }

    [Fact]
    public async Task Signed_in_through_the_host_bridge_the_background_sync_pushes_a_local_save_by_itself()
    {
        var clinic = await server.CreateClinicAsync("J26 Background Sync");
        await using var desktop = await DesktopClient.StartAsync(server);
        // The sign-in page calls the host bridge, which starts the sync runtime and asks for a first pass.
        var signedIn = await desktop.Services.GetRequiredService<IHostSessionBridge>().LoginAsync(
            new LoginRequest { Username = clinic.Email, Password = clinic.Password, TenantId = clinic.TenantId });
        Assert.True(signedIn.Success, signedIn.Message);
        var sync = desktop.Services.GetRequiredService<IClientSyncCoordinator>();
        // LastSuccessAt is set once the first pass has finished, so the save below cannot be part
        // of that pass.
        await WaitForAsync(async () => (await sync.GetStatusAsync()).LastSuccessAt is not null);

        var patient = await desktop.InScopeAsync(async sp =>
        {
            var patients = sp.GetRequiredService<IPatientService>();
            return (await patients.CreatePatientAsync(new PatientCreateUpdateDto
            {
                Code = await patients.GetNextPatientCodeAsync(), Name = "Saved While Online", BirthDate = new DateTime(1988, 8, 8)
            })).Response!;
        });

        // SaveDebounce after the save, the runtime runs a pass without being asked.
        await WaitForAsync(async () => await server.InTenantAsync(clinic.TenantId, async sp =>
            (await sp.GetRequiredService<IPatientService>().GetPatientByIdAsync(patient.Id)).Response is not null));
        // The outbox entry is acknowledged once the pass has read the server's reply.
        await WaitForAsync(async () => (await sync.GetStatusAsync()).PendingChanges == 0);
        // Stops the runtime so its background loop does not keep running past the end of the test.
        await desktop.Services.GetRequiredService<IClientSyncRuntime>().StopAsync();
    }

    [Fact]
    public async Task After_a_restart_with_a_cached_session_a_local_save_reaches_the_server_without_sync_now()
    {
        var clinic = await server.CreateClinicAsync("J26 Restart");
        // Both starts share the directory and the store, so the second start finds the encrypted
        // cache, its key and the cached session.
        var (directory, store) = (DesktopClient.NewDataDirectory(), new MemorySecureClientStore());
        // This client only signs in, which leaves the session the restart restores, and is
        // disposed at once.
        await using (var first = await DesktopClient.StartAsync(server, directory, store))
            await first.SignInAsync(clinic);

        // MainWindow's start: the container, the database, then the registered hosted services; the
        // page restores the cached session and the window's activation asks for a pass.
        await using var desktop = await DesktopClient.StartAsync(server, directory, store);
        await desktop.Services.StartHostedServicesAsync();
        // A non-null snapshot shows the session came back from the shared store without signing in
        // again.
        Assert.NotNull(await desktop.Services.GetRequiredService<IHostSessionBridge>().GetSessionSnapshotAsync());
        // This is the pass the window's activation asks for; it runs before the save, so a later
        // pass that the runtime schedules itself must push the new patient.
        await desktop.Services.GetRequiredService<IClientSyncRuntime>().RequestSyncAsync();

        var patient = await desktop.InScopeAsync(async sp =>
        {
            var patients = sp.GetRequiredService<IPatientService>();
            return JobSteps.Ok(await patients.CreatePatientAsync(new PatientCreateUpdateDto
            {
                Code = await patients.GetNextPatientCodeAsync(), Name = "Saved After Restart", BirthDate = new DateTime(1990, 2, 3)
            }));
        });
        await WaitForAsync(async () => await server.InTenantAsync(clinic.TenantId, async sp =>
            (await sp.GetRequiredService<IPatientService>().GetPatientByIdAsync(patient.Id)).Response is not null));
    }

    /// <summary>
    /// Polls every 100 ms up to 150 times, about 15 seconds in all, awaiting each check before the
    /// next delay, and fails the test if the condition never holds.
    /// </summary>
    private static async Task WaitForAsync(Func<Task<bool>> condition)
    {
        for (var attempt = 0; attempt < 150; attempt++)
        {
            if (await condition())
                return;
            await Task.Delay(100);
        }
        Assert.Fail("The background sync did not run.");
    }

    [Fact]
    public async Task Unsent_edits_of_a_row_go_as_one_change_and_a_row_deleted_before_it_was_sent_never_reaches_the_server()
    {
        var clinic = await server.CreateClinicAsync("J26 Outbox Rules");
        await using var desktop = await DesktopClient.StartAsync(server);
        await desktop.SignInAsync(clinic);
        var sync = desktop.Services.GetRequiredService<IClientSyncCoordinator>();
        // An initial pass, so only the changes made below are pending.
        Assert.True((await sync.SyncAsync()).Success);

        var (kept, dropped) = await desktop.InScopeAsync(async sp =>
        {
            var patients = sp.GetRequiredService<IPatientService>();
            var first = (await patients.CreatePatientAsync(new PatientCreateUpdateDto
            {
                Code = await patients.GetNextPatientCodeAsync(), Name = "First Name", BirthDate = new DateTime(1999, 9, 9)
            })).Response!;
            // Two updates of the unsent row, each sending back the code and birth date so only the
            // name changes.
            foreach (var name in new[] { "Second Name", "Final Name" })
            {
                var edit = await patients.UpdatePatientAsync(new PatientCreateUpdateDto
                {
                    Id = first.Id, Code = first.Code, Name = name, BirthDate = first.BirthDate
                });
                Assert.True(edit.Valid, edit.GetErrorMessage());
            }
            var mistake = (await patients.CreatePatientAsync(new PatientCreateUpdateDto
            {
                Code = await patients.GetNextPatientCodeAsync(), Name = "Entered By Mistake", BirthDate = new DateTime(2001, 1, 1)
            })).Response!;
            // The row deleted here was never sent, so its pending create is dropped rather than
            // followed by a delete.
            Assert.True((await patients.DeletePatientAsync(mistake.Id)).Valid);
            return (first, mistake);
        });
        // One pending change: the create and the two edits of the first row count once, and the
        // created-then-deleted row does not count.
        Assert.Equal(1, (await sync.GetStatusAsync()).PendingChanges);

        var result = await sync.SyncAsync();
        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal((1, 0), (result.Uploaded, result.Conflicts));
        // The single upload carried the last name, so the folded change holds the latest values.
        Assert.Equal("Final Name", (await J24_SyncV2Tests.OnServerAsync(server, clinic, kept.Id)).Name);
        // The deleted row never existed on the server.
        Assert.Null(await server.InTenantAsync(clinic.TenantId, async sp =>
            (await sp.GetRequiredService<IPatientService>().GetPatientByIdAsync(dropped.Id)).Response));
    }
}
