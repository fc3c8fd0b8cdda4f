/*
 * Declares billing operations on insurance providers, on the policies that link patients to
 * providers, and on claims. These members return bare DTOs, lists or bools rather than
 * OperationResult, and take no cancellation token. A caller therefore learns of a failure only
 * from the returned value or a thrown exception.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Contract for insurance provider / policy / claim service operations.
/// </summary>
[RemoteService(RemoteAccess.Billing)]
public interface IInsuranceService
{
    /// <summary>
    /// Contract for insurance provider operations.
    /// </summary>
    Task<List<InsuranceProviderDto>> GetProvidersAsync(string search = null, bool? isActive = null);
    Task<InsuranceProviderDto> GetProviderByIdAsync(Guid id);
    Task<InsuranceProviderDto> CreateProviderAsync(InsuranceProviderDto dto);
    /// <summary>
    /// Update takes only the DTO, with no separate id parameter, so the record to change must be
    /// identified from the DTO itself.
    /// </summary>
    Task<InsuranceProviderDto> UpdateProviderAsync(InsuranceProviderDto dto);
    /// <summary>
    /// Deletion reports its outcome only as a bool.
    /// </summary>
    Task<bool> DeleteProviderAsync(Guid id);

    /// <summary>
    /// Contract for insurance policy operations.
    /// </summary>
    Task<List<InsurancePolicyDto>> GetPoliciesAsync(
    Guid? patientId = null,
    Guid? providerId = null,
    string status = null);
    Task<InsurancePolicyDto> GetPolicyByIdAsync(Guid id);
    Task<InsurancePolicyDto> CreatePolicyAsync(InsurancePolicyDto dto);
    /// <summary>
    /// As with providers, the policy to update is identified from inside the DTO.
    /// </summary>
    Task<InsurancePolicyDto> UpdatePolicyAsync(InsurancePolicyDto dto);
    Task<bool> DeletePolicyAsync(Guid id);
    Task<List<InsurancePolicyDto>> GetPatientPoliciesAsync(Guid patientId);

    /// <summary>
    /// Contract for insurance claim operations.
    /// </summary>
    Task<List<InsuranceClaimDto>> GetClaimsAsync(
        Guid? patientId = null,
        Guid? providerId = null,
        string status = null,
        DateTime? fromDate = null,
        DateTime? toDate = null);
    Task<InsuranceClaimDto> GetClaimByIdAsync(Guid id);
    Task<InsuranceClaimDto> CreateClaimAsync(InsuranceClaimDto dto);
    Task<InsuranceClaimDto> UpdateClaimAsync(InsuranceClaimDto dto);
    Task<bool> DeleteClaimAsync(Guid id);
    /// <summary>
    /// The approved amount and the denial reason both default to null, so callers pass only the
    /// extras that apply to the new status.
    /// </summary>
    Task<InsuranceClaimDto> UpdateClaimStatusAsync(
        Guid id,
        string status,
        decimal? approvedAmount = null,
        string denialReason = null);
    Task<InsuranceStatisticsDto> GetStatisticsAsync(DateTime? fromDate = null, DateTime? toDate = null);
}
