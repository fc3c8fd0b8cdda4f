/*
 * Declares a Clinical-tagged remote contract for research studies and their enrolled subjects.
 * Studies get create, read, update and delete calls. Subjects are listed per study id and enrolled
 * from a ResearchSubjectDto. UpdateSubjectStatusAsync changes a subject's status using the
 * ResearchSubjectStatus enum from the data models namespace. Every call returns an
 * OperationResult.
 */
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface IResearchService
{
    Task<OperationResult<IEnumerable<ResearchStudyDto>>> GetStudiesAsync(CancellationToken ct = default);
    Task<OperationResult<ResearchStudyDto>> GetStudyByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<ResearchStudyDto>> CreateStudyAsync(ResearchStudyDto dto, CancellationToken ct = default);
    Task<OperationResult<ResearchStudyDto>> UpdateStudyAsync(Guid id, ResearchStudyDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteStudyAsync(Guid id, CancellationToken ct = default);

    Task<OperationResult<IEnumerable<ResearchSubjectDto>>> GetStudySubjectsAsync(Guid studyId, CancellationToken ct = default);
    Task<OperationResult<ResearchSubjectDto>> EnrollSubjectAsync(ResearchSubjectDto dto, CancellationToken ct = default);
    Task<OperationResult<ResearchSubjectDto>> UpdateSubjectStatusAsync(Guid id, ResearchSubjectStatus status, CancellationToken ct = default);
}
