/*
 * An HttpRequestException carrying a message and an optional HTTP status code, with no inner
 * exception.
 */
namespace ValmeRex.Sync.Client.Session;

using System.Net;

public sealed class ClientSessionHttpException : HttpRequestException
{
    public ClientSessionHttpException(string message, HttpStatusCode? statusCode)
        : base(message, null, statusCode)
    {
    }
}
