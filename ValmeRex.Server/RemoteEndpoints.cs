/*
 * Forwards any named service method to RemoteServiceDispatcher through one bearer-only POST route.
 * The body is size-checked, read as a RemoteCallRequest and dispatched with the caller's principal
 * and the request's abort token.
 */
using ValmeRex.Services.Remoting;
using Microsoft.AspNetCore.Mvc;

namespace ValmeRex.Server;

/// <summary>
/// POST api/remote/{service}/{method}: the one route behind every 002 Remote* proxy. The dispatcher's
/// status maps to 200, 400, 403 and 404.
/// </summary>
public static class RemoteEndpoints
{
    public static void MapRemoteEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapPost("/api/remote/{service}/{method}", async (string service, string method, HttpContext http, RemoteServiceDispatcher dispatcher) =>
            {
                // A declared length over the limit is refused before anything is read. The
                // RequestSizeLimit metadata below also caps bodies sent without a length.
                if (http.Request.ContentLength > RemoteServiceDispatcher.MaxRequestBytes)
                    return Results.StatusCode(StatusCodes.Status413PayloadTooLarge);
                // A JSON null body becomes an empty request instead of a null argument.
                var request = await http.Request.ReadFromJsonAsync<RemoteCallRequest>(RemoteServiceJson.Options, http.RequestAborted)
                              ?? new RemoteCallRequest();
                var result = await dispatcher.DispatchAsync(service, method, request, http.User, http.RequestAborted);
                // Any status other than the three named ones gives 404.
                return result.Status switch
                {
                    RemoteDispatchStatus.Completed => Results.Json(result.Response, RemoteServiceJson.Options),
                    RemoteDispatchStatus.Invalid => Results.BadRequest(new { error = result.Error }),
                    RemoteDispatchStatus.Forbidden => Results.StatusCode(StatusCodes.Status403Forbidden),
                    _ => Results.NotFound()
                };
            })
            .RequireAuthorization(p => p.AddAuthenticationSchemes(ServerSetup.BearerScheme).RequireAuthenticatedUser())
            .DisableAntiforgery()
            .WithMetadata(new RequestSizeLimitAttribute(RemoteServiceDispatcher.MaxRequestBytes));
    }
}
