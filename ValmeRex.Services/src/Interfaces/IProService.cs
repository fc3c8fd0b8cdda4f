/*
 * Declares a Clinical-tagged remote contract for Pro instruments and the submissions recorded
 * against them. Each call returns an OperationResult. Reads, creates and updates carry a payload;
 * deletes return a bare result. Every call accepts an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface IProService
{
    Task<OperationResult<IEnumerable<ProInstrumentDto>>> GetInstrumentsAsync(CancellationToken ct = default);
    Task<OperationResult<ProInstrumentDto>> GetInstrumentByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<ProInstrumentDto>> CreateInstrumentAsync(ProInstrumentDto dto, CancellationToken ct = default);
    Task<OperationResult<ProInstrumentDto>> UpdateInstrumentAsync(Guid id, ProInstrumentDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteInstrumentAsync(Guid id, CancellationToken ct = default);
    /// <summary>
    /// Submissions are fetched per patient id, not per instrument.
    /// </summary>
    Task<OperationResult<IEnumerable<ProSubmissionDto>>> GetPatientSubmissionsAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<ProSubmissionDto>> CreateSubmissionAsync(ProSubmissionDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteSubmissionAsync(Guid id, CancellationToken ct = default);
}
