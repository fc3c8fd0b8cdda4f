/*
 * Declares booking queries by date, patient or id, a conflict check, create, update and delete,
 * and two status transitions. It has no RemoteService attribute.
 */
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

public interface IBookingService
{
    Task<OperationResult<IEnumerable<BookingDto>>> GetBookingsByDateAsync(DateTime date, CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<BookingDto>>> GetBookingsByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<BookingDto>> GetBookingByIdAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the same DTO as create and update, and returns a list of BookingConflictDto rather
    /// than saving anything.
    /// </summary>
    Task<OperationResult<List<BookingConflictDto>>> CheckConflictsAsync(BookingCreateUpdateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<BookingDto>> CreateBookingAsync(BookingCreateUpdateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<BookingDto>> UpdateBookingAsync(BookingCreateUpdateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteBookingAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Both status calls, examined here and absent below, take only the booking id and return the
    /// updated BookingDto.
    /// </summary>
    Task<OperationResult<BookingDto>> MarkAsExaminedAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<BookingDto>> MarkAsAbsentAsync(Guid id, CancellationToken cancellationToken = default);
}
