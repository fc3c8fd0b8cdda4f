/*
 * Declares the patient portal surface: a patient's profile, upcoming bookings and history,
 * management of portal accounts, and messaging per account. Reads scoped to a patient take a
 * patient id, while messages are keyed by portal account id. It is marked with
 * RemoteService(RemoteAccess.Patients).
 */
using ValmeRex.Services.Remoting;
using ValmeRex.Services.DTOs;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Patients)]
public interface IPatientPortalService
{
    Task<OperationResult<PatientPortalProfileDto>> GetProfileAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<PatientPortalBookingDto>>> GetUpcomingBookingsAsync(Guid patientId, CancellationToken cancellationToken = default);
    /// <summary>
    /// History is returned as PatientTimelineEntryDto items, the same type the timeline service
    /// returns.
    /// </summary>
    Task<OperationResult<IEnumerable<PatientTimelineEntryDto>>> GetHistoryAsync(Guid patientId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Lists accounts with no patient or account filter parameter.
    /// </summary>
    Task<OperationResult<IEnumerable<PatientPortalAccountDto>>> GetAccountsAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<PatientPortalAccountDto>> CreateAccountAsync(PatientPortalCreateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeactivateAccountAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes a portal account id, not a patient id.
    /// </summary>
    Task<OperationResult<IEnumerable<PortalMessageDto>>> GetMessagesAsync(Guid accountId, CancellationToken cancellationToken = default);
    Task<OperationResult<PortalMessageDto>> SendMessageAsync(PortalMessageCreateDto dto, CancellationToken cancellationToken = default);
}
