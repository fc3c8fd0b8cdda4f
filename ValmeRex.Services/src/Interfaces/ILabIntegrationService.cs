using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Sends local lab orders to an external lab and stores the returned
/// results against the local lab order.
/// </summary>
[RemoteService(RemoteAccess.Clinical)]
public interface ILabIntegrationService
{
    /// <summary>
    /// Returns integration orders across all local lab orders.
    /// </summary>
    Task<OperationResult<IEnumerable<LabIntegrationOrderDto>>> GetAllOrdersAsync(CancellationToken ct = default);
    /// <summary>
    /// Keyed by the local lab order's id, not by the integration order's id. The result is a
    /// sequence, not a single entry.
    /// </summary>
    Task<OperationResult<IEnumerable<LabIntegrationOrderDto>>> GetByLabOrderAsync(Guid labOrderId, CancellationToken ct = default);

    /// <summary>
    /// Sends a local lab order to an external lab and records the integration
    /// order.
    ///
    /// Examples:
    ///   dto.LabOrderId = orderGuid;
    ///   var result = await svc.SendToExternalLabAsync(dto);
    /// </summary>
    Task<OperationResult<LabIntegrationOrderDto>> SendToExternalLabAsync(LabIntegrationOrderCreateDto dto, CancellationToken ct = default);

    /// <summary>
    /// Re-tries a failed (or stuck) integration order.
    /// </summary>
    Task<OperationResult> RetryAsync(Guid id, CancellationToken ct = default);

    /// <summary>
    /// Lists the transport configs that CreateOrUpdateLabConfigAsync creates and updates.
    /// </summary>
    Task<OperationResult<IEnumerable<ExternalLabConfigDto>>> GetLabConfigsAsync(CancellationToken ct = default);

    /// <summary>Creates (empty Id) or updates (matching Id) a lab transport config.</summary>
    Task<OperationResult<ExternalLabConfigDto>> CreateOrUpdateLabConfigAsync(ExternalLabConfigCreateUpdateDto dto, CancellationToken ct = default);
}
