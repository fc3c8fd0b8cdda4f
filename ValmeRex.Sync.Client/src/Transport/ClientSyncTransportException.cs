/*
 * HTTP failure raised by the sync transport, carrying an optional status code and inner exception.
 */
using System.Net;

namespace ValmeRex.Sync.Client.Transport;
public sealed class ClientSyncTransportException : HttpRequestException
{
    public ClientSyncTransportException(string message, HttpStatusCode? statusCode = null, Exception? innerException = null)
        : base(message, innerException, statusCode) { }
}
