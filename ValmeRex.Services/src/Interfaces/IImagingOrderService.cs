using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Radiology / imaging orders: ordering studies, tracking their status, and
/// reporting results. Proxyable.
/// </summary>
[RemoteService(RemoteAccess.Clinical)]
public interface IImagingOrderService
{
    /// <summary>
    /// Lists orders for one patient. GetPendingOrdersAsync is the narrower call for orders not yet
    /// reported.
    /// </summary>
    Task<OperationResult<IEnumerable<ImagingOrderDto>>> GetOrdersByPatientAsync(Guid patientId, CancellationToken ct = default);
    /// <summary>Orders not yet reported (Ordered, InProgress, or Completed).</summary>
    Task<OperationResult<IEnumerable<ImagingOrderDto>>> GetPendingOrdersAsync(CancellationToken ct = default);
    /// <summary>
    /// Looks up one order by its Guid id. The generated order number (e.g. "IMG-0001") is a
    /// separate string and is not this id.
    /// </summary>
    Task<OperationResult<ImagingOrderDto>> GetOrderByIdAsync(Guid id, CancellationToken ct = default);
    /// <summary>Creates an imaging order in <see cref="ImagingOrderStatus.Ordered"/>; the order number is auto-generated.</summary>
    Task<OperationResult<ImagingOrderDto>> CreateOrderAsync(ImagingOrderCreateDto dto, CancellationToken ct = default);
    /// <summary>
    /// Sets an order's status. Use this for the acknowledge/start workflow
    /// (Ordered -> InProgress -> Completed). Use <see cref="ReportResultAsync"/>
    /// to populate the report and move an order into <see cref="ImagingOrderStatus.Reported"/>.
    /// </summary>
    Task<OperationResult<ImagingOrderDto>> UpdateOrderStatusAsync(Guid id, ImagingOrderStatus status, CancellationToken ct = default);
    /// <summary>
    /// Writes the radiology report on an order. A non-empty ReportDetails
    /// moves the order into <see cref="ImagingOrderStatus.Reported"/>.
    /// </summary>
    Task<OperationResult<ImagingOrderDto>> ReportResultAsync(ImagingResultUpdateDto dto, CancellationToken ct = default);
    /// <summary>
    /// Returns an OperationResult with no payload, so the outcome is read from the result rather
    /// than from a returned order.
    /// </summary>
    Task<OperationResult> DeleteOrderAsync(Guid id, CancellationToken ct = default);
    /// <summary>Generates the next imaging order number, e.g. "IMG-0001".</summary>
    Task<OperationResult<string>> GenerateOrderNumberAsync(CancellationToken ct = default);
}
