using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Detailed referral/specialist-consult tracking with closed-loop response (R30).
/// Sits alongside the simpler IReferralService — kept separate to avoid touching the
/// shipped referral screen.
/// </summary>
[RemoteService(RemoteAccess.Patients)]
public interface IReferralTrackingService
{
    /// <summary>
    /// The simpler IReferralService returns bare values. Here every call returns an OperationResult
    /// and accepts a cancellation token.
    /// </summary>
    Task<OperationResult<IEnumerable<ReferralRecordDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<IEnumerable<ReferralRecordDto>>> GetAllAsync(CancellationToken ct = default);
    Task<OperationResult<ReferralRecordDto>> GetByIdAsync(Guid id, CancellationToken ct = default);
    /// <summary>
    /// A single method covers both create and update.
    /// </summary>
    Task<OperationResult<ReferralRecordDto>> CreateOrUpdateAsync(ReferralRecordCreateUpdateDto dto, CancellationToken ct = default);
    /// <summary>
    /// Takes the data-model ReferralStatus enum instead of a free string.
    /// </summary>
    Task<OperationResult> UpdateStatusAsync(Guid id, ReferralStatus status, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);
}
