/*
 * Declares management of prediction models, plus running and listing predictions per patient. It
 * is marked with RemoteService(RemoteAccess.Reports).
 */
using ValmeRex.Services.Remoting;
using ValmeRex.Services.DTOs;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Reports)]
public interface IPredictionService
{
    Task<OperationResult<IEnumerable<PredictionModelDto>>> GetModelsAsync(CancellationToken ct = default);
    Task<OperationResult<PredictionModelDto?>> CreateModelAsync(PredictionModelDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteModelAsync(Guid id, CancellationToken ct = default);

    /// <summary>
    /// Lists the predictions stored for one patient.
    /// </summary>
    Task<OperationResult<IEnumerable<PredictionResultDto>>> GetPatientPredictionsAsync(Guid patientId, CancellationToken ct = default);
    /// <summary>
    /// Running a prediction takes a result DTO as input and returns a nullable result DTO.
    /// </summary>
    Task<OperationResult<PredictionResultDto?>> RunPredictionAsync(PredictionResultDto dto, CancellationToken ct = default);
}
