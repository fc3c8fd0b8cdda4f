using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using Xunit;

namespace ValmeRex.Tests.Jobs;

/// <summary>
/// The desktop's WPF adapters run only on Windows; here the built ValmeRex.WpfHybrid assembly is read
/// as metadata to check that each adapter MainWindow registers implements the contract it is
/// registered for.
/// </summary>
public sealed class J27_DesktopHostServicesTests
{
    [Fact]
    public void Each_wpf_adapter_implements_its_contract()
    {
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

        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "ValmeRex.sln")))
            root = Path.GetDirectoryName(root)!;
        var dll = Directory.GetFiles(Path.Combine(root, "007_ValmeRexWpfHybrid", "bin"), "ValmeRex.WpfHybrid.dll", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();
        using var pe = new PEReader(File.OpenRead(dll));
        var metadata = pe.GetMetadataReader();

        var implemented = new Dictionary<string, HashSet<string>>();
        foreach (var handle in metadata.TypeDefinitions)
        {
            var type = metadata.GetTypeDefinition(handle);
            if (metadata.GetString(type.Namespace) != "ValmeRex.WpfHybrid.Services")
                continue;
            implemented[metadata.GetString(type.Name)] = type.GetInterfaceImplementations()
                .Select(i => metadata.GetInterfaceImplementation(i).Interface)
                .Where(i => i.Kind == HandleKind.TypeReference)
                .Select(i => metadata.GetTypeReference((TypeReferenceHandle)i))
                .Select(r => metadata.GetString(r.Namespace) + "." + metadata.GetString(r.Name))
                .ToHashSet();
        }

        foreach (var (adapter, contract) in expected)
        {
            Assert.True(implemented.TryGetValue(adapter, out var contracts), adapter + " is missing");
            Assert.Contains(contract, contracts);
        }
    }
}
