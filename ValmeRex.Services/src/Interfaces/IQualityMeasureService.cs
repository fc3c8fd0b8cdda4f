/*
 * Declares a Reports-tagged remote contract for quality measures and the reports on them. Measures
 * get create, read, update and delete calls. Reports are listed per measure id, and
 * GenerateReportAsync takes a QualityMeasureReportDto as input and returns one.
 */
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Reports)]
public interface IQualityMeasureService
{
    Task<OperationResult<IEnumerable<QualityMeasureDto>>> GetMeasuresAsync(CancellationToken ct = default);
    Task<OperationResult<QualityMeasureDto>> GetMeasureByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<QualityMeasureDto>> CreateMeasureAsync(QualityMeasureDto dto, CancellationToken ct = default);
    Task<OperationResult<QualityMeasureDto>> UpdateMeasureAsync(Guid id, QualityMeasureDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteMeasureAsync(Guid id, CancellationToken ct = default);
    /// <summary>
    /// Reports are keyed by the measure they belong to.
    /// </summary>
    Task<OperationResult<IEnumerable<QualityMeasureReportDto>>> GetReportsAsync(Guid measureId, CancellationToken ct = default);
    Task<OperationResult<QualityMeasureReportDto>> GenerateReportAsync(QualityMeasureReportDto dto, CancellationToken ct = default);
}
