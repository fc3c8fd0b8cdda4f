/*
 * Maps the sync routes under one group that needs an authenticated bearer with a TenantId claim.
 * The exception is capabilities, which answers anonymously with the limits below. Batch and
 * snapshot first enforce those limits, then pass the claim's tenant and the request to
 * ISyncV2Service and return its result. The same constants are advertised to clients and applied
 * here.
 */
using System.Security.Claims;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Server;

/// <summary>
/// The Sync V2 routes that 002's SyncV2HttpTransport calls: capabilities, a batch of local
/// mutations, and snapshot pages. The tenant always comes from the bearer, never from the body.
/// </summary>
public static class SyncEndpoints
{
    public const string Base = "/api/sync/v2/";
    public const int MaxMutationsPerBatch = 500;
    public const int MaxPageSize = 1000;

    public static void MapSyncEndpoints(this IEndpointRouteBuilder app)
    {
        // Every route in the group inherits this policy, so a bearer without a TenantId claim is
        // refused before any handler runs, and TenantId below can rely on the claim.
        var sync = app.MapGroup(Base)
            .RequireAuthorization(p => p.AddAuthenticationSchemes(ServerSetup.BearerScheme).RequireAuthenticatedUser().RequireClaim("TenantId"))
            .DisableAntiforgery();

        sync.MapGet("capabilities", () => new SyncCapabilitiesResponse
        {
            SyncV2Supported = true,
            ProtocolVersion = 2,
            SupportsSnapshot = true,
            SupportsIdempotentMutations = true,
            SupportsServerWinsConflicts = true,
            MaxMutationsPerBatch = MaxMutationsPerBatch,
            MaxPageSize = MaxPageSize
        }).AllowAnonymous(); // The activation check reads it before a session exists (fresh or offline start).

        sync.MapPost("batch", async (SyncBatchRequest request, ClaimsPrincipal user, ISyncV2Service service, CancellationToken ct) =>
        {
            // An oversized batch, e.g. 501 mutations, is refused whole with a 400 before the
            // service sees any of it.
            if (request.Mutations.Count > MaxMutationsPerBatch)
                return Results.BadRequest(new { error = $"At most {MaxMutationsPerBatch} mutations per batch." });
            return Results.Ok(await service.ProcessBatchAsync(TenantId(user), request, ClientSessionEndpoints.UserId(user), ct));
        });

        sync.MapPost("snapshot", async (string deviceId, string? continuationToken, int? pageSize, HttpRequest http,
            ClaimsPrincipal user, ISyncV2Service service, CancellationToken ct) =>
        {
            // The seed catalog is optional: when the request has no declared length or a zero
            // length, the body is not read and the catalog stays null.
            var seedCatalog = http.ContentLength > 0 ? await http.ReadFromJsonAsync<SyncSeedCatalog>(ct) : null;
            // A missing page size means the maximum; out-of-range values are pulled into range,
            // e.g. 0 becomes 1 and 5000 becomes 1000.
            var size = Math.Clamp(pageSize ?? MaxPageSize, 1, MaxPageSize);
            return await service.GetSnapshotPageAsync(TenantId(user), deviceId, continuationToken ?? string.Empty, size, seedCatalog, ct);
        });
    }

    /// <summary>
    /// Only called behind the group policy, which requires the claim; the anonymous capabilities
    /// route never calls it.
    /// </summary>
    private static Guid TenantId(ClaimsPrincipal user) => Guid.Parse(user.FindFirst("TenantId")!.Value);
}
