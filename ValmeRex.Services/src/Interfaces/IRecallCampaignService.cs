/*
 * Declares a FrontDesk-tagged remote contract for recall campaigns. Campaigns are saved through
 * one create-or-update call, and their per-patient items are read separately. GenerateRecallsAsync
 * returns only an OperationResult with no payload, so callers re-read the items with
 * GetPatientRecallsAsync to see what it produced.
 */
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.FrontDesk)]
public interface IRecallCampaignService
{
    Task<OperationResult<IEnumerable<RecallCampaignDto>>> GetAllAsync(CancellationToken ct = default);
    Task<OperationResult<RecallCampaignDto>> GetByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<RecallCampaignDto>> CreateOrUpdateAsync(RecallCampaignCreateUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);

    /// <summary>Returns individual recall items for a campaign.</summary>
    Task<OperationResult<IEnumerable<PatientRecallDto>>> GetPatientRecallsAsync(Guid campaignId, CancellationToken ct = default);

    /// <summary>Create PatientRecall + mobile notification entries for eligible patients.</summary>
    Task<OperationResult> GenerateRecallsAsync(Guid campaignId, CancellationToken ct = default);
}
