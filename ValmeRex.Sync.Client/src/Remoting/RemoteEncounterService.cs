using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Generated remote proxy for IEncounterService.
/// </summary>
[System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteEncounterService : IEncounterService
{
    private const string Service = "EncounterService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteEncounterService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<System.Collections.Generic.IEnumerable<EncounterDto>>> GetPatientEncountersAsync(System.Guid patientId, System.Threading.CancellationToken ct)
        => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<EncounterDto>>(
            Service, "GetPatientEncountersAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["patientId"] = patientId },
            ct);

    public Task<OperationResult<EncounterDto>> GetEncounterByIdAsync(System.Guid id, System.Threading.CancellationToken ct)
        => _invoker.InvokeAsync<EncounterDto>(
            Service, "GetEncounterByIdAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["id"] = id },
            ct);

    public Task<OperationResult<EncounterDto>> CreateEncounterAsync(EncounterDto dto, System.Threading.CancellationToken ct)
        => _invoker.InvokeAsync<EncounterDto>(
            Service, "CreateEncounterAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto },
            ct);

    public Task<OperationResult<EncounterDto>> UpdateEncounterAsync(System.Guid id, EncounterDto dto, System.Threading.CancellationToken ct)
        => _invoker.InvokeAsync<EncounterDto>(
            Service, "UpdateEncounterAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["id"] = id, ["dto"] = dto },
            ct);

    public Task<OperationResult> DeleteEncounterAsync(System.Guid id, System.Threading.CancellationToken ct)
        => _invoker.InvokeAsync(
            Service, "DeleteEncounterAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["id"] = id },
            ct);

    public Task<OperationResult<System.Collections.Generic.IEnumerable<EpisodeOfCareDto>>> GetPatientEpisodesAsync(System.Guid patientId, System.Threading.CancellationToken ct)
        => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<EpisodeOfCareDto>>(
            Service, "GetPatientEpisodesAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["patientId"] = patientId },
            ct);

    public Task<OperationResult<EpisodeOfCareDto>> CreateEpisodeAsync(EpisodeOfCareDto dto, System.Threading.CancellationToken ct)
        => _invoker.InvokeAsync<EpisodeOfCareDto>(
            Service, "CreateEpisodeAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto },
            ct);

    public Task<OperationResult<EpisodeOfCareDto>> UpdateEpisodeAsync(System.Guid id, EpisodeOfCareDto dto, System.Threading.CancellationToken ct)
        => _invoker.InvokeAsync<EpisodeOfCareDto>(
            Service, "UpdateEpisodeAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["id"] = id, ["dto"] = dto },
            ct);

    public Task<OperationResult> DeleteEpisodeAsync(System.Guid id, System.Threading.CancellationToken ct)
        => _invoker.InvokeAsync(
            Service, "DeleteEpisodeAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["id"] = id },
            ct);
}
