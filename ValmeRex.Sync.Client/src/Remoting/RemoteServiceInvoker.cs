/*
 * Turns a proxy call into one authenticated HTTP POST and folds the outcome back into the shape
 * the proxy returns. Each public Invoke overload delegates to SendAsync. SendAsync resolves the
 * active server profile, serializes the named arguments and attaches a bearer token, and on a 401
 * it refreshes the token once and resends. ReadAsync reduces the HTTP status to a RemoteReply that
 * holds either the parsed server reply or one user-facing error text. The OperationResult
 * overloads copy that error into Errors, while the value and void overloads throw
 * HttpRequestException carrying the status code; the static ServerOnly helpers answer without any
 * request.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using ValmeRex.Services;
using ValmeRex.Services.Remoting;
using ValmeRex.Sync.Client.Abstractions;
using Microsoft.Extensions.Options;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Sends one remote proxy call to POST {BaseUri}/api/remote/{service}/{method} with the bearer
/// token of the client session, and maps the server's reply back to the proxy's return shape.
/// </summary>
public sealed class RemoteServiceInvoker
{
    /// <summary>
    /// CreateClient in SendAsync asks the factory for the client configured under this name.
    /// </summary>
    public const string HttpClientName = "ValmeRex.Client.Remote";

    /// <summary>
    /// One text serves both the failed results and the NotSupportedException of the ServerOnly
    /// helpers.
    /// </summary>
    private const string ServerOnlyMessage = "This operation is only available on the server.";
    /// <summary>
    /// Used when no token can be obtained before the call, when a refresh yields none, and when the
    /// server answers 401, so callers see one sign-in text in all three cases.
    /// </summary>
    private const string SignInRequiredMessage = "An online authenticated session is required. Sign in again to continue.";

    /// <summary>The argument map of a method that takes no arguments besides its cancellation token.</summary>
    public static readonly IReadOnlyDictionary<string, object?> NoArguments = new Dictionary<string, object?>();

    /// <summary>
    /// The profile store and token provider are queried on every invocation, so switching server or
    /// signing in again takes effect on the next call.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IServerProfileStore _profiles;
    private readonly IClientTokenProvider _tokens;
    private readonly ClientSyncOptions _options;

    public RemoteServiceInvoker(
        IHttpClientFactory httpClientFactory,
        IServerProfileStore profiles,
        IClientTokenProvider tokens,
        IOptions<ClientSyncOptions> options)
    {
        _httpClientFactory = httpClientFactory;
        _profiles = profiles;
        _tokens = tokens;
        // Options are read once here; AllowInsecureLoopback is handed to each profile validation.
        _options = options.Value;
    }

    /// <summary>For methods returning OperationResult; server errors come back in the result.</summary>
    public async Task<OperationResult> InvokeAsync(
        string service,
        string method,
        IReadOnlyDictionary<string, object?> arguments,
        CancellationToken cancellationToken = default)
    {
        // A reply carries exactly one of Error or Response: every path that builds a RemoteReply
        // without an error supplies a parsed reply, which the else branch relies on.
        var reply = await SendAsync(service, method, arguments, cancellationToken).ConfigureAwait(false);
        var result = new OperationResult();
        if (reply.Error is not null) result.Errors.Add(reply.Error);
        else result.Errors.AddRange(reply.Response!.Errors);
        return result;
    }

    /// <summary>For methods returning OperationResult&lt;T&gt;; server errors come back in the result.</summary>
    public async Task<OperationResult<T>> InvokeAsync<T>(
        string service,
        string method,
        IReadOnlyDictionary<string, object?> arguments,
        CancellationToken cancellationToken = default)
    {
        // Same shape as the non-generic overload, plus a value that is read only when no error
        // came back.
        var reply = await SendAsync(service, method, arguments, cancellationToken).ConfigureAwait(false);
        var result = new OperationResult<T>();
        if (reply.Error is not null)
        {
            result.Errors.Add(reply.Error);
            return result;
        }
        // Response stays at default when the server sent no value or JSON null, and server errors
        // are added even when a value is present, so callers must check Errors rather than
        // Response.
        result.Response = Deserialize<T>(reply.Response!.Response);
        result.Errors.AddRange(reply.Response.Errors);
        return result;
    }

    /// <summary>For methods returning a plain value; a refused call throws, since the value cannot carry errors.</summary>
    public async Task<T> InvokeValueAsync<T>(
        string service,
        string method,
        IReadOnlyDictionary<string, object?> arguments,
        CancellationToken cancellationToken = default)
    {
        var reply = await SendAsync(service, method, arguments, cancellationToken).ConfigureAwait(false);
        // The HTTP status travels on the exception, so a caller can tell 401 from 403; a missing
        // token reports Unauthorized here too.
        if (reply.Error is not null) throw new HttpRequestException(reply.Error, null, reply.StatusCode);
        // The null-forgiving operator hides a default value: a null server reply returns
        // default(T), for example null for a reference type or 0 for int.
        return Deserialize<T>(reply.Response!.Response)!;
    }

    /// <summary>For methods returning Task; a refused call throws.</summary>
    public async Task InvokeVoidAsync(
        string service,
        string method,
        IReadOnlyDictionary<string, object?> arguments,
        CancellationToken cancellationToken = default)
    {
        var reply = await SendAsync(service, method, arguments, cancellationToken).ConfigureAwait(false);
        if (reply.Error is not null) throw new HttpRequestException(reply.Error, null, reply.StatusCode);
    }

    /// <summary>Server-only methods make no request and return a failed result.</summary>
    public static Task<OperationResult<T>> ServerOnlyResult<T>() =>
        Task.FromResult(OperationResult<T>.Failure(ServerOnlyMessage));

    public static Task<OperationResult> ServerOnlyResult() =>
        Task.FromResult(OperationResult.Failure(ServerOnlyMessage));

    /// <summary>Server-only methods with a plain value make no request and fail with NotSupportedException.</summary>
    public static Task<T> ServerOnlyValue<T>() =>
        Task.FromException<T>(new NotSupportedException(ServerOnlyMessage));

    public static Task ServerOnlyVoid() =>
        Task.FromException(new NotSupportedException(ServerOnlyMessage));

    /// <summary>
    /// StatusCode is the HTTP status of the answer, or Unauthorized when no token was available and
    /// nothing was sent.
    /// </summary>
    private sealed record RemoteReply(RemoteCallResponse? Response, string? Error, HttpStatusCode? StatusCode);

    private async Task<RemoteReply> SendAsync(
        string service,
        string method,
        IReadOnlyDictionary<string, object?> arguments,
        CancellationToken cancellationToken)
    {
        // A missing profile throws instead of producing an error reply, so it surfaces as an
        // exception from every Invoke overload.
        var profile = await _profiles.GetActiveAsync(cancellationToken).ConfigureAwait(false)
                      ?? throw new InvalidOperationException("No server profile is selected.");
        // Validation runs before any token is requested or any request is built.
        profile.Validate(_options.AllowInsecureLoopback);
        // Each argument is serialized by its runtime type, the way the server binds it.
        var body = new RemoteCallRequest
        {
            Arguments = arguments.ToDictionary(
                argument => argument.Key,
                argument => JsonSerializer.SerializeToElement(argument.Value, RemoteServiceJson.Options))
        };

        // false asks for the current token without forcing a refresh; a forced refresh is reserved
        // for the 401 path below.
        var token = await _tokens.GetAccessTokenAsync(false, cancellationToken).ConfigureAwait(false);
        if (token is null) return new RemoteReply(null, SignInRequiredMessage, HttpStatusCode.Unauthorized);

        var client = _httpClientFactory.CreateClient(HttpClientName);
        // The body is built once and reused, so both attempts send identical arguments; only the
        // message is rebuilt, since an HttpRequestMessage cannot be sent twice.
        using (var firstRequest = CreateRequest(profile, service, method, body, token))
        using (var firstResponse = await client.SendAsync(firstRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false))
        {
            // Only a 401 falls through to the retry, and the using blocks dispose the first
            // request and response before the refreshed token is fetched.
            if (firstResponse.StatusCode != HttpStatusCode.Unauthorized)
                return await ReadAsync(firstResponse, service, method, cancellationToken).ConfigureAwait(false);
        }

        // A 401 forces one token refresh and exactly one retry, as the client-session calls do.
        token = await _tokens.GetAccessTokenAsync(true, cancellationToken).ConfigureAwait(false);
        // A refresh that yields no token ends the call with the sign-in error rather than sending
        // an unauthenticated request.
        if (token is null) return new RemoteReply(null, SignInRequiredMessage, HttpStatusCode.Unauthorized);
        using var retryRequest = CreateRequest(profile, service, method, body, token);
        using var retryResponse = await client.SendAsync(retryRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
        // A second 401 is not retried; ReadAsync maps it to the sign-in message.
        return await ReadAsync(retryResponse, service, method, cancellationToken).ConfigureAwait(false);
    }

    private static HttpRequestMessage CreateRequest(
        ServerProfile profile,
        string service,
        string method,
        RemoteCallRequest body,
        string accessToken)
    {
        // Preserve a base path such as /valmerex/ when resolving the API route.
        var baseUri = profile.BaseUri.AbsoluteUri.EndsWith("/", StringComparison.Ordinal)
            ? profile.BaseUri
            : new Uri(profile.BaseUri.AbsoluteUri + "/");
        // Relative resolution drops the last segment of a base that lacks a trailing slash, which
        // is why the base was normalized above; EscapeDataString keeps each name inside a single
        // path segment, so a slash or question mark cannot change the route.
        var uri = new Uri(baseUri, "api/remote/" + Uri.EscapeDataString(service) + "/" + Uri.EscapeDataString(method));
        var request = new HttpRequestMessage(HttpMethod.Post, uri)
        {
            Content = JsonContent.Create(body, options: RemoteServiceJson.Options)
        };
        request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
        // The token is set on the request message, not on the HttpClient, so the refreshed token
        // of a retry applies only to that request.
        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
        return request;
    }

    private static async Task<RemoteReply> ReadAsync(
        HttpResponseMessage response,
        string service,
        string method,
        CancellationToken cancellationToken)
    {
        // Only 200 leads to the body being parsed as a reply; every other status becomes an error
        // text.
        switch (response.StatusCode)
        {
            case HttpStatusCode.OK:
                // A body that is literal JSON null throws instead of yielding a reply with no
                // Response, which keeps the one-of-Response-or-Error rule.
                var reply = await response.Content.ReadFromJsonAsync<RemoteCallResponse>(RemoteServiceJson.Options, cancellationToken).ConfigureAwait(false)
                            ?? throw new HttpRequestException($"The server returned an empty reply for {service}.{method}.", null, response.StatusCode);
                return new RemoteReply(reply, null, response.StatusCode);
            case HttpStatusCode.BadRequest:
                // The server answers a request it cannot bind with {"error": "..."}.
                var problem = await ReadErrorAsync(response, cancellationToken).ConfigureAwait(false);
                // Falls back to a generic text when the body is not the expected error object.
                return new RemoteReply(null, problem ?? $"The server rejected the call to {service}.{method}.", response.StatusCode);
            case HttpStatusCode.Unauthorized:
                return new RemoteReply(null, SignInRequiredMessage, response.StatusCode);
            case HttpStatusCode.Forbidden:
                return new RemoteReply(null, "You do not have permission to perform this action.", response.StatusCode);
            case HttpStatusCode.NotFound:
                return new RemoteReply(null, $"The server does not offer {service}.{method}. It may run a different version.", response.StatusCode);
            default:
                // For example, status 500 with reason Internal Server Error gives "The server
                // returned 500 (Internal Server Error) for FeeScheduleService.GetSchedulesAsync.".
                return new RemoteReply(null, $"The server returned {(int)response.StatusCode} ({response.ReasonPhrase}) for {service}.{method}.", response.StatusCode);
        }
    }

    private static async Task<string?> ReadErrorAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        try
        {
            using var document = await JsonDocument.ParseAsync(
                await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false),
                cancellationToken: cancellationToken).ConfigureAwait(false);
            // Only a top-level object whose error property is a string counts; an object without
            // it, an array, or a non-string error all give null.
            return document.RootElement.ValueKind == JsonValueKind.Object &&
                   document.RootElement.TryGetProperty("error", out var error) &&
                   error.ValueKind == JsonValueKind.String
                ? error.GetString()
                : null;
        }
        catch (JsonException)
        {
            // Malformed JSON also gives null, so the caller's generic message is used; other
            // exceptions, such as cancellation, propagate.
            return null;
        }
    }

    /// <summary>
    /// Both an absent Response and an explicit JSON null give default(T) without calling the
    /// serializer.
    /// </summary>
    private static T? Deserialize<T>(JsonElement? response) =>
        response is { ValueKind: not JsonValueKind.Null } value
            ? value.Deserialize<T>(RemoteServiceJson.Options)
            : default;
}
