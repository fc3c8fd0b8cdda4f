/*
 * Checks desktop host integration without running the desktop. One test reads the built desktop
 * assembly's metadata and matches each adapter type in its services namespace to the interface it
 * must implement. The other renders the shell's user menu with bUnit and shows the update entry
 * appears only when the registered checker supports updates. Clicking install in that test hands
 * the offered update to the checker.
 */
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using Bunit;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Xunit;

namespace ValmeRex.Tests.Jobs;

/// <summary>
/// The desktop's WPF adapters run only on Windows; here the built ValmeRex.WpfHybrid assembly is read
/// as metadata to check that each adapter MainWindow registers implements the contract it is
/// registered for.
/// </summary>
[Collection(ServerCollection.Name)]
public sealed class J27_DesktopHostServicesTests(ServerFixture server)
{
    [Fact]
    public void Each_wpf_adapter_implements_its_contract()
    {
        // Maps each adapter's simple type name to the full name of its contract; only types in the
        // desktop's services namespace are matched against these keys.
        var expected = new Dictionary<string, string>
        {
            ["WpfZoomHostController"] = "ValmeRex.Shared.UI.Services.IZoomHostController",
            ["WpfSensorFolderImporter"] = "ValmeRex.Shared.UI.Services.ISensorFolderImporter",
            ["VelopackAppUpdateChecker"] = "ValmeRex.Shared.UI.Services.IAppUpdateChecker",
            ["WpfReportPrintService"] = "ValmeRex.Shared.UI.Services.IReportPrintService",
            ["WpfDpapiSecureClientStore"] = "ValmeRex.Sync.Client.Abstractions.ISecureClientStore",
            ["WpfServerProfileStore"] = "ValmeRex.Sync.Client.Abstractions.IServerProfileStore",
            ["WpfExternalUriLauncher"] = "ValmeRex.Sync.Client.Abstractions.IExternalUriLauncher",
            ["WpfExternalBrowserSignIn"] = "ValmeRex.Sync.Client.Abstractions.IExternalBrowserSignIn",
            ["WpfClientConnectivity"] = "ValmeRex.Sync.Client.Abstractions.IClientConnectivity"
        };

        // Walks up from the test output folder to the folder that holds the solution file.
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "ValmeRex.sln")))
            root = Path.GetDirectoryName(root)!;
        // Searches every build output under the project's bin folder and takes the most recently
        // written copy, so an older configuration's build is not the one inspected.
        var dll = Directory.GetFiles(Path.Combine(root, "ValmeRex.WpfHybrid", "bin"), "ValmeRex.WpfHybrid.dll", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();
        // The assembly is read as metadata through PEReader rather than loaded, so its
        // Windows-only dependencies never have to resolve.
        using var pe = new PEReader(File.OpenRead(dll));
        var metadata = pe.GetMetadataReader();

        var implemented = new Dictionary<string, HashSet<string>>();
        foreach (var handle in metadata.TypeDefinitions)
        {
            var type = metadata.GetTypeDefinition(handle);
            if (metadata.GetString(type.Namespace) != "ValmeRex.WpfHybrid.Services")
                continue;
            // Only interfaces referenced from other assemblies, as TypeReference handles, are
            // collected; interfaces defined in the desktop assembly itself and generic
            // instantiations, which appear as TypeSpecification handles, are left out.
            implemented[metadata.GetString(type.Name)] = type.GetInterfaceImplementations()
                .Select(i => metadata.GetInterfaceImplementation(i).Interface)
                .Where(i => i.Kind == HandleKind.TypeReference)
                .Select(i => metadata.GetTypeReference((TypeReferenceHandle)i))
                .Select(r => metadata.GetString(r.Namespace) + "." + metadata.GetString(r.Name))
                .ToHashSet();
        }

        foreach (var (adapter, contract) in expected)
        {
            // A missing key means no type of that name exists in the namespace; Contains then
            // checks that type's interface set.
            Assert.True(implemented.TryGetValue(adapter, out var contracts), adapter + " is missing");
            Assert.Contains(contract, contracts);
        }
    }

    [Fact]
    public async Task The_user_menu_offers_the_update_check_only_where_the_host_can_update()
    {
        var clinic = await server.CreateClinicAsync("J27 Updates");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // Labels are looked up through the same localizer the UI uses, so the assertions match
            // the rendered text.
            var l = sp.GetRequiredService<IStringLocalizer<AppStrings>>();
            // The web's NoOpAppUpdateChecker: no entry.
            await using (var web = await JobSteps.SignedInUiAsync(sp, clinic))
            {
                // With the web's checker, the account menu does not contain the update entry's
                // text.
                Assert.DoesNotContain(l["CheckForUpdates"].Value, JobSteps.OpenUserMenu(JobSteps.RenderShell(web), l["Account"]));
            }

            // A checker that can update (the desktop registers VelopackAppUpdateChecker): the entry
            // checks, offers the update found, and installs it once accepted.
            await using var desktop = await JobSteps.SignedInUiAsync(sp, clinic);
            var feed = new FeedWithUpdate();
            // Registered on this context before the shell renders, the fake feed is the checker
            // the menu resolves.
            desktop.Services.AddSingleton<IAppUpdateChecker>(feed);
            var menu = JobSteps.RenderShell(desktop);
            JobSteps.ChooseFromUserMenu(menu, l["Account"], l["CheckForUpdates"]);
            // WaitForAssertion retries while the check runs asynchronously; the message is
            // formatted with the version the fake feed offers.
            menu.WaitForAssertion(() => Assert.Contains(l["UpdateAvailable", "2.1.0"].Value, menu.Markup));
            // Finds the dialog's install button by its localized label and clicks it.
            menu.FindAll(".mud-dialog button").Single(b => b.TextContent.Trim() == l["InstallUpdate"].Value).Click();
            // The install choice reaches the checker's OpenDownloadAsync, which the fake records.
            menu.WaitForAssertion(() => Assert.Equal("2.1.0", feed.Installed?.Version));
        });
    }

    /// <summary>An update feed with a newer release, recording what the menu asks it to install.</summary>
    private sealed class FeedWithUpdate : IAppUpdateChecker
    {
        /// <summary>
        /// Set only by OpenDownloadAsync, so a non-null value shows the menu asked for this update.
        /// </summary>
        public AppUpdate? Installed { get; private set; }
        /// <summary>
        /// A supported checker is the case in which the menu offers the entry.
        /// </summary>
        public bool IsSupported => true;
        public string CurrentVersion => "2.0.0";

        /// <summary>
        /// Always offers 2.1.0, a newer version than CurrentVersion's 2.0.0.
        /// </summary>
        public Task<AppUpdate?> CheckAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult<AppUpdate?>(new AppUpdate("2.1.0", new Uri("http://localhost/updates/ValmeRex-2.1.0-full.nupkg"), 40));

        public Task OpenDownloadAsync(AppUpdate update, CancellationToken cancellationToken = default)
        {
            Installed = update;
            return Task.CompletedTask;
        }
    }
}
