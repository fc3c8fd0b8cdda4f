/*
 * Declares a Patients-tagged remote contract for referrals. Unlike most contracts here, it returns
 * DTOs, bools and strings directly, with no OperationResult wrapper and no cancellation token.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Patients)]
public interface IReferralService
{
    /// <summary>
    /// Every filter is optional, and direction and status are plain strings.
    /// </summary>
    Task<List<ReferralDto>> GetReferralsAsync(
        Guid? patientId = null,
        string? direction = null,
        string? status = null,
        DateTime? fromDate = null,
        DateTime? toDate = null);

    Task<ReferralDto?> GetReferralByIdAsync(Guid id);
    Task<ReferralDto> CreateReferralAsync(ReferralDto dto);
    Task<ReferralDto> UpdateReferralAsync(ReferralDto dto);
    /// <summary>
    /// Success is reported as a bool.
    /// </summary>
    Task<bool> DeleteReferralAsync(Guid id);
    Task<ReferralDto> UpdateReferralStatusAsync(Guid id, string status, string? feedback = null);
    Task<List<ReferralDto>> GetPatientReferralsAsync(Guid patientId);
    Task<ReferralStatisticsDto> GetStatisticsAsync(DateTime? fromDate = null, DateTime? toDate = null);
    Task<string> GenerateReferralNumberAsync();
    Task<List<string>> GetSpecialtiesAsync();
}
