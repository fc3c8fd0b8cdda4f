/*
 * Declares an outgoing email sender that reports whether it is configured and sends one
 * EmailMessage, returning the outcome as an OperationResult.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace ValmeRex.Services.Interfaces;

public interface IEmailSender
{
    bool IsConfigured { get; }
    Task<OperationResult> SendAsync(EmailMessage message, CancellationToken cancellationToken = default);
}
