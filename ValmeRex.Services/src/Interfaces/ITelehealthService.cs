/*
 * Declares the FrontDesk telehealth contract. Sessions are created from a create DTO, found by id
 * or booking, and moved through start and end calls by id. Upcoming sessions can be listed for all
 * staff or one employee.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;


namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.FrontDesk)]
public interface ITelehealthService
{
    Task<OperationResult<TelehealthSessionDto>> CreateSessionAsync(TelehealthSessionCreateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<TelehealthSessionDto>> GetSessionByIdAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// A booking id resolves to a single session.
    /// </summary>
    Task<OperationResult<TelehealthSessionDto>> GetSessionByBookingAsync(Guid bookingId, CancellationToken cancellationToken = default);
    Task<OperationResult<TelehealthSessionDto>> StartSessionAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Ending a session can also record optional notes and an integer quality rating, both
    /// defaulting to null.
    /// </summary>
    Task<OperationResult<TelehealthSessionDto>> EndSessionAsync(Guid id, string? notes = null, int? qualityRating = null, CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<TelehealthSessionDto>>> GetUpcomingSessionsAsync(Guid? employeeId = null, CancellationToken cancellationToken = default);
}
