/*
 * Declares duplicate-patient handling: reporting candidates, listing them, resolving them, merging
 * patients and reading merge logs. It is marked with RemoteService(RemoteAccess.Administration).
 */
using ValmeRex.Services.Remoting;
using ValmeRex.Services.DTOs;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Administration)]
public interface IPatientMergeService
{
    /// <summary>
    /// The status filter is optional and defaults to null. It uses the DuplicateDetectionStatus
    /// type from the data models namespace.
    /// </summary>
    Task<OperationResult<IEnumerable<DuplicatePatientCandidateDto>>> GetDuplicateCandidatesAsync(Data.Models.DuplicateDetectionStatus? status = null, CancellationToken ct = default);
    Task<OperationResult<DuplicatePatientCandidateDto?>> ReportDuplicateAsync(DuplicatePatientCandidateDto dto, CancellationToken ct = default);
    /// <summary>
    /// The resolution is passed as a DuplicateDetectionStatus value for the candidate with the
    /// given id.
    /// </summary>
    Task<OperationResult<DuplicatePatientCandidateDto?>> ResolveDuplicateAsync(Guid id, Data.Models.DuplicateDetectionStatus resolution, CancellationToken ct = default);
    /// <summary>
    /// The merge takes a merge log DTO as input and returns a nullable merge log DTO.
    /// </summary>
    Task<OperationResult<PatientMergeLogDto?>> MergePatientsAsync(PatientMergeLogDto dto, CancellationToken ct = default);
    Task<OperationResult<IEnumerable<PatientMergeLogDto>>> GetMergeLogsAsync(CancellationToken ct = default);
}
