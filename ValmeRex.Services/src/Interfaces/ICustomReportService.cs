using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Saved report definitions exposed remotely at Reports access. A single CreateOrUpdateAsync call
/// covers both saving paths. RunReportAsync executes a stored definition by id and returns a
/// CustomReportResultDto, which is a separate type from the definition DTO.
/// </summary>
[RemoteService(RemoteAccess.Reports)]
public interface ICustomReportService
{
    Task<OperationResult<IEnumerable<CustomReportDto>>> GetAllAsync(CancellationToken ct = default);
    Task<OperationResult<CustomReportDto>> GetByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<CustomReportDto>> CreateOrUpdateAsync(CustomReportCreateUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult<CustomReportResultDto>> RunReportAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);
}
