/*
 * Declares listing, fetching, saving and deleting a patient's perio exams. It is marked with
 * RemoteService(RemoteAccess.Clinical).
 */
using ValmeRex.Services.Remoting;
using ValmeRex.Services.DTOs;
using System.Threading;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface IPerioChartService
{
    /// <summary>
    /// Listing returns summary DTOs in a List, while a single fetch returns the full exam DTO.
    /// </summary>
    Task<OperationResult<List<PerioSummaryDto>>> GetExamsAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<PerioExamDto?>> GetExamAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Saving takes the full exam DTO and returns the saved exam.
    /// </summary>
    Task<OperationResult<PerioExamDto>> SaveExamAsync(PerioExamDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteExamAsync(Guid id, CancellationToken cancellationToken = default);
}
