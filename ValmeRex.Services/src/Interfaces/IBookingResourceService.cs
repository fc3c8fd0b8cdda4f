/*
 * Declares FrontDesk-level create, read, update and delete for booking resources, with all or only
 * active resources listable, each result wrapped in OperationResult.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.FrontDesk)]
public interface IBookingResourceService
{
    Task<OperationResult<IEnumerable<BookingResourceDto>>> GetAllResourcesAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<BookingResourceDto>>> GetActiveResourcesAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<BookingResourceDto>> GetResourceByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<BookingResourceDto>> CreateResourceAsync(BookingResourceCreateUpdateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Update takes only the shared create/update DTO, with no separate id, unlike
    /// GetResourceByIdAsync and DeleteResourceAsync.
    /// </summary>
    Task<OperationResult<BookingResourceDto>> UpdateResourceAsync(BookingResourceCreateUpdateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteResourceAsync(Guid id, CancellationToken cancellationToken = default);
}
