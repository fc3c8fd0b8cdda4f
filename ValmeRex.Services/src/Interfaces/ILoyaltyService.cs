/*
 * Contract for patient loyalty accounts, marked for Billing remote access. An account is looked up
 * or enrolled by patient id, and transactions are added through a create DTO. Tier configurations
 * have their own list, create, update and delete operations, and every call returns an
 * OperationResult.
 */
namespace ValmeRex.Services.Interfaces;

using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

[RemoteService(RemoteAccess.Billing)]
public interface ILoyaltyService
{
    Task<OperationResult<LoyaltyAccountDto>> GetAccountByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<LoyaltyAccountDto>> EnrollPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<LoyaltyTransactionDto>> AddTransactionAsync(LoyaltyTransactionCreateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Keyed by the loyalty account id, not the patient id, so the caller first gets the account
    /// through GetAccountByPatientAsync or EnrollPatientAsync.
    /// </summary>
    Task<OperationResult<IEnumerable<LoyaltyTransactionDto>>> GetTransactionsAsync(Guid accountId, CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<LoyaltyTierConfigDto>>> GetTierConfigsAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<LoyaltyTierConfigDto>> CreateTierConfigAsync(LoyaltyTierConfigDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<LoyaltyTierConfigDto>> UpdateTierConfigAsync(LoyaltyTierConfigDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteTierConfigAsync(Guid id, CancellationToken cancellationToken = default);
}
