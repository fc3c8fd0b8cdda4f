/*
 * Declares a FrontDesk-tagged remote contract for queue display configurations. Configurations can
 * be listed, saved through one create-or-update call with its own DTO, or deleted by id, and each
 * call returns an OperationResult.
 */
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Service for displaying patient queue on public monitors/TV
/// </summary>
[RemoteService(RemoteAccess.FrontDesk)]
public interface IQueueDisplayService
{
    Task<OperationResult<IEnumerable<QueueDisplayConfigDto>>> GetConfigsAsync(CancellationToken ct = default);
    Task<OperationResult<QueueDisplayConfigDto>> CreateOrUpdateConfigAsync(QueueDisplayConfigCreateUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteConfigAsync(Guid id, CancellationToken ct = default);
}
