/*
 * Contract for online booking requests and their settings, marked for FrontDesk remote access.
 * Requests are submitted from a create DTO, listed with an optional status filter and fetched by
 * id. A request is then confirmed against an existing booking id, rejected with a reason, or
 * cancelled. A separate get and update pair manages the booking configuration.
 */
namespace ValmeRex.Services.Interfaces;

using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

[RemoteService(RemoteAccess.FrontDesk)]
public interface IOnlineBookingService
{
    Task<OperationResult<IEnumerable<OnlineBookingRequestDto>>> GetRequestsAsync(string status = null, CancellationToken cancellationToken = default);
    Task<OperationResult<OnlineBookingRequestDto>> GetRequestByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<OnlineBookingRequestDto>> SubmitRequestAsync(OnlineBookingRequestCreateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<OnlineBookingRequestDto>> ConfirmRequestAsync(Guid id, Guid bookingId, CancellationToken cancellationToken = default);
    Task<OperationResult<OnlineBookingRequestDto>> RejectRequestAsync(Guid id, string reason, CancellationToken cancellationToken = default);
    Task<OperationResult> CancelRequestAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<OnlineBookingConfigDto>> GetConfigAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<OnlineBookingConfigDto>> UpdateConfigAsync(OnlineBookingConfigDto dto, CancellationToken cancellationToken = default);
}
