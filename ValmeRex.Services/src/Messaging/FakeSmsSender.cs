using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace ValmeRex.Services.Messaging;

/// <summary>
/// The default sender ("Fake"): sends nothing and reports every message as accepted with a
/// generated id, so the outbox and message log work without a gateway.
/// </summary>
public sealed class FakeSmsSender(ILogger<FakeSmsSender>? logger = null) : ISmsSender
{
    private readonly ILogger _logger = logger ?? NullLogger<FakeSmsSender>.Instance;

    public string ProviderName => "Fake";

    public Task<SmsSendResult> SendAsync(string to, string body, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var id = "fake-" + Guid.NewGuid().ToString("N");
        _logger.LogDebug("Fake SMS {ExternalId} to {To} ({Parts} part(s)) not sent.", id, to, SmsText.Segments(body));
        return Task.FromResult(new SmsSendResult(true, ExternalId: id));
    }
}
