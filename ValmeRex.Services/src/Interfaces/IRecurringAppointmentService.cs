/*
 * Declares a FrontDesk-tagged remote contract for recurring appointment series. Create and update
 * share RecurringAppointmentCreateDto, and update takes the id separately. Pause and resume return
 * the updated series, while cancel returns only an OperationResult.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces
{
    /// <summary>
    /// Service for managing recurring appointments (weekly, monthly, custom)
    /// </summary>
    [RemoteService(RemoteAccess.FrontDesk)]
    public interface IRecurringAppointmentService
    {
        Task<OperationResult<IEnumerable<RecurringAppointmentDto>>> GetByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Lists series across all patients, unlike GetByPatientAsync.
        /// </summary>
        Task<OperationResult<IEnumerable<RecurringAppointmentDto>>> GetActiveAsync(CancellationToken cancellationToken = default);

        Task<OperationResult<RecurringAppointmentDto>> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);

        Task<OperationResult<RecurringAppointmentDto>> CreateAsync(RecurringAppointmentCreateDto dto, CancellationToken cancellationToken = default);

        Task<OperationResult<RecurringAppointmentDto>> UpdateAsync(Guid id, RecurringAppointmentCreateDto dto, CancellationToken cancellationToken = default);

        /// <summary>
        /// PauseAsync and ResumeAsync act on the id alone, with no dates, and hand back the series
        /// so the caller sees its new state.
        /// </summary>
        Task<OperationResult<RecurringAppointmentDto>> PauseAsync(Guid id, CancellationToken cancellationToken = default);

        Task<OperationResult<RecurringAppointmentDto>> ResumeAsync(Guid id, CancellationToken cancellationToken = default);

        Task<OperationResult> CancelAsync(Guid id, CancellationToken cancellationToken = default);
    }
}
