/*
 * Contract for stock alerts, marked for FrontDesk remote access: list the active alerts,
 * acknowledge one by id, and run a check that generates alerts.
 */
namespace ValmeRex.Services.Interfaces;

using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

[RemoteService(RemoteAccess.FrontDesk)]
public interface ILowStockAlertService
{
    Task<OperationResult<IEnumerable<LowStockAlertDto>>> GetActiveAlertsAsync(CancellationToken ct = default);
    Task<OperationResult> AcknowledgeAlertAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult> CheckAndGenerateAlertsAsync(CancellationToken ct = default);
}
