using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Contract for insurance fee schedules (reimbursement rate cards) and
/// their items.
/// </summary>
[RemoteService(RemoteAccess.Billing)]
public interface IInsuranceFeeScheduleService
{
    /// <summary>
    /// Lists the fee schedules of one insurance provider.
    /// </summary>
    Task<OperationResult<IEnumerable<InsuranceFeeScheduleDto>>> GetByProviderAsync(Guid insuranceProviderId, CancellationToken ct = default);

    /// <summary>
    /// Returns one fee schedule by id.
    /// </summary>
    Task<OperationResult<InsuranceFeeScheduleDto>> GetByIdAsync(Guid id, CancellationToken ct = default);

    /// <summary>
    /// Creates a fee schedule (empty Id) or updates an existing one (matching Id).
    /// </summary>
    Task<OperationResult<InsuranceFeeScheduleDto>> CreateOrUpdateAsync(InsuranceFeeScheduleCreateUpdateDto dto, CancellationToken ct = default);

    /// <summary>
    /// Adds an item to a fee schedule.
    /// </summary>
    Task<OperationResult<FeeScheduleItemDto>> AddItemAsync(FeeScheduleItemCreateDto dto, CancellationToken ct = default);

    /// <summary>
    /// Removes an item from its fee schedule.
    /// </summary>
    Task<OperationResult> RemoveItemAsync(Guid itemId, CancellationToken ct = default);

    /// <summary>
    /// Deletes a fee schedule.
    /// </summary>
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);
}
