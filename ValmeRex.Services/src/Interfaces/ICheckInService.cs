/*
 * Front-desk check-in operations, tagged for remote access at the FrontDesk level, over today's
 * sessions and booking checklists. Sessions and checklists share CheckInSessionDto, so saving a
 * checklist returns a session-shaped record.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.FrontDesk)]
public interface ICheckInService
{
    Task<OperationResult<IEnumerable<CheckInSessionDto>>> GetTodaySessionsAsync(CancellationToken ct = default);
    Task<OperationResult<CheckInSessionDto>> GetSessionByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<CheckInSessionDto>> CheckInPatientAsync(CheckInSessionDto dto, CancellationToken ct = default);
    Task<OperationResult<CheckInSessionDto>> UpdateSessionAsync(Guid id, CheckInSessionDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteSessionAsync(Guid id, CancellationToken ct = default);

    /// <summary>
    /// Checklists are looked up in bulk from a list of booking ids and come back as a List.
    /// </summary>
    Task<OperationResult<List<CheckInSessionDto>>> GetChecklistsAsync(List<Guid> bookingIds, CancellationToken ct = default);
    Task<OperationResult<CheckInSessionDto>> SaveChecklistAsync(CheckInSessionDto dto, CancellationToken ct = default);
}
