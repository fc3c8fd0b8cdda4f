/*
 * Declares clinical-access create, read, update and delete for service orders: list one patient's
 * orders, fetch by id, create, update and delete.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;


namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface IServiceOrderService
{
    Task<OperationResult<IEnumerable<ServiceOrderDto>>> GetPatientOrdersAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<ServiceOrderDto>> GetOrderByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<ServiceOrderDto>> CreateOrderAsync(ServiceOrderDto dto, CancellationToken ct = default);
    /// <summary>
    /// Update passes the target id separately from the DTO, while create takes only the DTO.
    /// </summary>
    Task<OperationResult<ServiceOrderDto>> UpdateOrderAsync(Guid id, ServiceOrderDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteOrderAsync(Guid id, CancellationToken ct = default);
}
