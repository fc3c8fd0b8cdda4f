using System.Collections.Generic;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// This contract is exposed under Reports access. None of its members takes a CancellationToken, so
/// a running export can't be cancelled through it.
/// </summary>
[RemoteService(RemoteAccess.Reports)]
public interface IExportService
{
    Task<ExportResultDto> ExportPatientsAsync(ExportRequestDto request);
    Task<ExportResultDto> ExportBookingsAsync(ExportRequestDto request);
    Task<ExportResultDto> ExportExaminationsAsync(ExportRequestDto request);
    Task<ExportResultDto> ExportBillingAsync(ExportRequestDto request);
    Task<ExportResultDto> ExportInventoryAsync(ExportRequestDto request);

    /// <summary>Returns all column names for a given entity type so the UI can build the column picker.</summary>
    Task<List<string>> GetAvailableColumnsAsync(string entityType);
}
