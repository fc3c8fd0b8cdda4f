// Runs the local stand-in for the outside HTTP services in-process (for tests): started on a given
// loopback port with the server's callback address and the shared secrets, stopped when done.
using System.Net;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace ValmeRex.OutsideServices;

public sealed class OutsideServicesHost : IAsyncDisposable
{
    private readonly WebApplication _app;

    private OutsideServicesHost(WebApplication app, OutsideServicesApp services, string baseUrl)
    {
        _app = app;
        Services = services;
        BaseUrl = baseUrl;
    }

    /// <summary>Where the stand-in listens, e.g. http://127.0.0.1:5090 (no trailing slash).</summary>
    public string BaseUrl { get; }

    /// <summary>The stand-ins' state (Stripe objects, Paymob intentions, WhatsApp messages, webhook log).</summary>
    public OutsideServicesApp Services { get; }

    /// <summary>
    /// Starts the stand-in on 127.0.0.1:<paramref name="port"/> (0 picks a free port), posting its
    /// callbacks to <see cref="OutsideServicesOptions.CallbackBaseUrl"/>.
    /// </summary>
    public static async Task<OutsideServicesHost> StartAsync(int port, OutsideServicesOptions options, CancellationToken cancellationToken = default)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port));

        var app = builder.Build();
        var services = new OutsideServicesApp(options);
        services.Map(app);
        await app.StartAsync(cancellationToken);

        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        return new OutsideServicesHost(app, services, address.TrimEnd('/'));
    }

    /// <summary>Waits for the callbacks raised so far to be delivered.</summary>
    public Task WhenWebhooksDeliveredAsync() => Services.Webhooks.WhenIdleAsync();

    public async Task StopAsync(CancellationToken cancellationToken = default)
    {
        await _app.StopAsync(cancellationToken);
    }

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
        Services.Mail?.Dispose();
    }
}
