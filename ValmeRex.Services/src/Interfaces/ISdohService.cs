using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;


namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Aggregate SDOH (Social Determinants of Health) service covering the determinant catalogue,
/// patient screenings, and patient referrals in a single contract.
/// </summary>
[RemoteService(RemoteAccess.Clinical)]
public interface ISdohService
{
    // Determinants
    Task<OperationResult<IEnumerable<SocialDeterminantDto>>> GetDeterminantsAsync(CancellationToken ct = default);
    /// <summary>
    /// Determinants can be created and deleted, but this contract has no update for them.
    /// </summary>
    Task<OperationResult<SocialDeterminantDto>> CreateDeterminantAsync(SocialDeterminantDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteDeterminantAsync(Guid id, CancellationToken ct = default);

    // Screenings (per patient)
    Task<OperationResult<IEnumerable<SdohScreeningDto>>> GetPatientScreeningsAsync(Guid patientId, CancellationToken ct = default);
    /// <summary>
    /// Unlike ISdohScreeningService, screenings here are created from the plain SdohScreeningDto
    /// and have no update call.
    /// </summary>
    Task<OperationResult<SdohScreeningDto>> CreateScreeningAsync(SdohScreeningDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteScreeningAsync(Guid id, CancellationToken ct = default);

    // Referrals (per patient)
    Task<OperationResult<IEnumerable<SdohReferralDto>>> GetPatientReferralsAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<SdohReferralDto>> CreateReferralAsync(SdohReferralDto dto, CancellationToken ct = default);
    /// <summary>
    /// For referral updates the id comes apart from the DTO, so the id argument names the target.
    /// </summary>
    Task<OperationResult<SdohReferralDto>> UpdateReferralAsync(Guid id, SdohReferralDto dto, CancellationToken ct = default);
}
