/*
 * Clinical-access contract for orders and results: order status for one examination and result
 * history for one patient, both returned as lists inside an OperationResult.
 */
namespace ValmeRex.Services.Interfaces;

using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

[RemoteService(RemoteAccess.Clinical)]
public interface IOrderResultService
{
    Task<OperationResult<List<VisitOrderStatusDto>>> GetVisitOrdersAsync(Guid examinationId, CancellationToken cancellationToken = default);
    Task<OperationResult<List<PatientResultDto>>> GetPatientResultsAsync(Guid patientId, CancellationToken cancellationToken = default);
}
