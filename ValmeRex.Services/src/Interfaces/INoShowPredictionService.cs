/*
 * Reports-level contract for no-show risk: a prediction for one patient, optionally tied to a
 * booking, and the high-risk bookings for a given date.
 */
namespace ValmeRex.Services.Interfaces;

using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

[RemoteService(RemoteAccess.Reports)]
public interface INoShowPredictionService
{
    Task<OperationResult<NoShowPredictionDto>> PredictAsync(Guid patientId, Guid? bookingId = null, CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<NoShowPredictionDto>>> GetHighRiskBookingsAsync(DateTime date, CancellationToken cancellationToken = default);
}
