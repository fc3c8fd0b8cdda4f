/*
 * Remote contract at the FrontDesk access level for the waiting list. It lists active entries or a
 * patient's entries, and fetches, creates and updates an entry. It also moves an entry on by
 * notifying, booking or cancelling it.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.FrontDesk)]
public interface IWaitingListService
{
    Task<OperationResult<IEnumerable<WaitingListEntryDto>>> GetActiveEntriesAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<WaitingListEntryDto>>> GetByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<WaitingListEntryDto>> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<WaitingListEntryDto>> CreateAsync(WaitingListEntryCreateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<WaitingListEntryDto>> UpdateAsync(Guid id, WaitingListEntryCreateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<WaitingListEntryDto>> NotifyAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the booking id alongside the entry id and returns the updated entry.
    /// </summary>
    Task<OperationResult<WaitingListEntryDto>> BookAsync(Guid id, Guid bookingId, CancellationToken cancellationToken = default);
    Task<OperationResult> CancelAsync(Guid id, CancellationToken cancellationToken = default);
}
