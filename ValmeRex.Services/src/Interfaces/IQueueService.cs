using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces
{
    /// <summary>
    /// Service for managing the patient queue (waiting room)
    /// Handles patient check-in, queue management, and real-time status updates
    /// </summary>
    [RemoteService(RemoteAccess.FrontDesk)]
    public interface IQueueService
    {
        // Check-in & Queue Management
        Task<QueueEntryDto> CheckInAsync(QueueCheckInDto dto);
        /// <summary>
        /// Unlike the OperationResult contracts, these return the entry itself and take no
        /// CancellationToken, so a caller cannot abort them once started.
        /// </summary>
        Task<QueueEntryDto> CallPatientAsync(QueueCallDto dto);
        Task<QueueEntryDto> StartConsultationAsync(Guid queueEntryId);
        Task<QueueEntryDto> CompleteConsultationAsync(Guid queueEntryId);
        Task<QueueEntryDto> MarkNoShowAsync(Guid queueEntryId);
        Task<QueueEntryDto> CancelQueueEntryAsync(Guid queueEntryId);
        /// <summary>
        /// Priority is a free string, so the signature does not limit which values are accepted.
        /// </summary>
        Task<QueueEntryDto> UpdatePriorityAsync(Guid queueEntryId, string priority);

        // Self check-in (token / QR)
        Task<List<QueueAwaitingCheckInDto>> GetBookingsAwaitingCheckInAsync();

        // Queue Queries
        Task<List<QueueEntryDto>> GetTodayQueueAsync();
        Task<List<QueueEntryDto>> GetWaitingPatientsAsync();
        /// <summary>
        /// The return type is non-nullable. How a missing id, or a patient with no entry, is
        /// reported is left to the implementation.
        /// </summary>
        Task<QueueEntryDto> GetQueueEntryAsync(Guid id);
        Task<QueueEntryDto> GetPatientQueueStatusAsync(Guid patientId);

        // Queue Display
        Task<QueueDisplayDto> GetQueueDisplayAsync();

        // Queue Statistics
        Task<QueueStatsDto> GetQueueStatsAsync(DateTime? date = null);

        // Queue Number Generation
        Task<int> GetNextQueueNumberAsync();
    }
}
