/*
 * Declares the billing contract for fee schedules and the items inside them. Every call returns an
 * OperationResult wrapper, so callers check that wrapper for failure rather than relying on a bare
 * value, and each call accepts an optional cancellation token.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Manages fee schedules and their items (e.g. a default fee list or an
/// insurance-provider-specific fee list). Proxyable.
/// </summary>
[RemoteService(RemoteAccess.Billing)]
public interface IFeeScheduleService
{
    Task<OperationResult<IEnumerable<FeeScheduleDto>>> GetSchedulesAsync(CancellationToken ct = default);
    Task<OperationResult<FeeScheduleDto>> GetScheduleByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<FeeScheduleDto>> CreateScheduleAsync(FeeScheduleDto dto, CancellationToken ct = default);
    Task<OperationResult<FeeScheduleDto>> UpdateScheduleAsync(Guid id, FeeScheduleDto dto, CancellationToken ct = default);
    /// <summary>
    /// Deletion returns the non-generic OperationResult, so it reports only success or failure,
    /// with no data.
    /// </summary>
    Task<OperationResult> DeleteScheduleAsync(Guid id, CancellationToken ct = default);

    /// <summary>
    /// Items are listed per schedule through its id.
    /// </summary>
    Task<OperationResult<IEnumerable<FeeScheduleItemDto>>> GetScheduleItemsAsync(Guid feeScheduleId, CancellationToken ct = default);
    /// <summary>
    /// Item creation takes no separate schedule id, so any link to a schedule has to come from the
    /// DTO itself.
    /// </summary>
    Task<OperationResult<FeeScheduleItemDto>> CreateItemAsync(FeeScheduleItemDto dto, CancellationToken ct = default);
    Task<OperationResult<FeeScheduleItemDto>> UpdateItemAsync(Guid id, FeeScheduleItemDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteItemAsync(Guid id, CancellationToken ct = default);
}
