using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// The audit trail: writing entries, and reading them with filters and statistics.
/// </summary>
[RemoteService(RemoteAccess.Administration)]
public interface IAuditService
{
    /// <summary>
    /// Writes one entry. Any clinic user's actions are logged, so this overrides the
    /// Administration level set on the interface.
    /// </summary>
    [RemoteAccess(RemoteAccess.AnyClinicUser)]
    Task LogAsync(Guid? userId, string? userName, string action, string? entityType, Guid? entityId, string? description, string? oldValues = null, string? newValues = null, string? ipAddress = null);
    Task<List<AuditLogDto>> GetLogsAsync(AuditFilterDto filter);
    Task<AuditStatisticsDto> GetStatisticsAsync(DateTime? fromDate = null, DateTime? toDate = null);
    Task<int> GetTotalCountAsync(AuditFilterDto filter);
}
