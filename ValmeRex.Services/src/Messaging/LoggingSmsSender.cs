using Microsoft.Extensions.Logging;

namespace ValmeRex.Services.Messaging;

/// <summary>
/// The "Log" sender: writes each message to the log instead of sending it, and reports it as
/// accepted.
/// </summary>
public sealed class LoggingSmsSender(ILogger<LoggingSmsSender> logger) : ISmsSender
{
    public string ProviderName => "Log";

    public Task<SmsSendResult> SendAsync(string to, string body, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var id = "log-" + Guid.NewGuid().ToString("N");
        logger.LogInformation("SMS {ExternalId} to {To} ({Parts} part(s)): {Body}", id, to, SmsText.Segments(body), body);
        return Task.FromResult(new SmsSendResult(true, ExternalId: id));
    }
}
