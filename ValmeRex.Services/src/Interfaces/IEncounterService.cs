/*
 * Declares the clinical contract for a patient's encounters and episodes of care. Each has
 * list-by-patient, create, update and delete calls, and only encounters also have a single-record
 * fetch. All operations are asynchronous and report through OperationResult.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface IEncounterService
{
    Task<OperationResult<IEnumerable<EncounterDto>>> GetPatientEncountersAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<EncounterDto>> GetEncounterByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<EncounterDto>> CreateEncounterAsync(EncounterDto dto, CancellationToken ct = default);
    /// <summary>
    /// Updates take the target id separately from the DTO, for both encounters and episodes.
    /// </summary>
    Task<OperationResult<EncounterDto>> UpdateEncounterAsync(Guid id, EncounterDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteEncounterAsync(Guid id, CancellationToken ct = default);

    Task<OperationResult<IEnumerable<EpisodeOfCareDto>>> GetPatientEpisodesAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<EpisodeOfCareDto>> CreateEpisodeAsync(EpisodeOfCareDto dto, CancellationToken ct = default);
    Task<OperationResult<EpisodeOfCareDto>> UpdateEpisodeAsync(Guid id, EpisodeOfCareDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteEpisodeAsync(Guid id, CancellationToken ct = default);
}
