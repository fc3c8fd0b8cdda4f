using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Direct-message contract exposed remotely at FrontDesk access. Messages are listed with an
/// optional isIncoming flag that defaults to null, and can also be read, sent and deleted. A
/// separate address book of DirectAddressDto entries can be listed, added to and deleted from, but
/// not updated. Every call returns an OperationResult.
/// </summary>
[RemoteService(RemoteAccess.FrontDesk)]
public interface IDirectMessagingService
{
    Task<OperationResult<IEnumerable<DirectMessageDto>>> GetMessagesAsync(bool? isIncoming = null, CancellationToken ct = default);
    Task<OperationResult<DirectMessageDto>> GetMessageByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<DirectMessageDto>> SendMessageAsync(DirectMessageDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteMessageAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<IEnumerable<DirectAddressDto>>> GetAddressBookAsync(CancellationToken ct = default);
    Task<OperationResult<DirectAddressDto>> CreateAddressAsync(DirectAddressDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteAddressAsync(Guid id, CancellationToken ct = default);
}
