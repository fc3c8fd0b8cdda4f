/*
 * Handles care episodes over a single repository and maps entities to DTOs that include invoice
 * totals. Episodes start Active, can be completed only from Active, and can be cancelled from any
 * status. Input errors come back as failure results, but repository exceptions are not caught and
 * reach the caller.
 */
namespace ValmeRex.Services.Implementations;

using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

/// <summary>
/// Service for CareEpisode operations.
/// </summary>
public class CareEpisodeService(ICareEpisodeRepository repository) : ICareEpisodeService
{
    private readonly ICareEpisodeRepository _repository = repository;

    public async Task<OperationResult<IEnumerable<CareEpisodeDto>>> GetActiveEpisodesByPatientAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        var episodes = await _repository.GetActiveEpisodesByPatientAsync(patientId, cancellationToken);
        return OperationResult<IEnumerable<CareEpisodeDto>>.Success(episodes.Select(MapToDto));
    }

    public async Task<OperationResult<CareEpisodeDto>> GetEpisodeByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Loads invoices with the episode so InvoiceCount and TotalBilled in MapToDto have data;
        // when no invoices are attached, both read as 0.
        var episode = await _repository.GetEpisodeWithInvoicesAsync(id, cancellationToken);
        if (episode == null)
            return OperationResult<CareEpisodeDto>.Failure("Care episode not found");

        return OperationResult<CareEpisodeDto>.Success(MapToDto(episode));
    }

    public async Task<OperationResult<CareEpisodeDto>> CreateEpisodeAsync(CareEpisodeCreateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        // PatientId is set only here, because updates never move an episode to another patient.
        // Status always starts as Active.
        var entity = new CareEpisode
        {
            PatientId = dto.PatientId,
            Name = dto.Name,
            Type = (CareEpisodeType)dto.Type,
            StartDate = dto.StartDate,
            EndDate = dto.EndDate,
            GlobalFee = dto.GlobalFee,
            Status = CareEpisodeStatus.Active,
            Notes = dto.Notes
        };

        await _repository.AddAsync(entity, cancellationToken);
        return OperationResult<CareEpisodeDto>.Success(MapToDto(entity));
    }

    public async Task<OperationResult<CareEpisodeDto>> UpdateEpisodeAsync(CareEpisodeCreateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        if (!dto.Id.HasValue)
            return OperationResult<CareEpisodeDto>.Failure("Episode ID is required");

        var entity = await _repository.GetByIdAsync(dto.Id.Value, cancellationToken);
        if (entity == null)
            return OperationResult<CareEpisodeDto>.Failure("Care episode not found");

        // Status and PatientId are left unchanged; status moves only through CompleteEpisodeAsync
        // and CancelEpisodeAsync.
        entity.Name = dto.Name;
        entity.Type = (CareEpisodeType)dto.Type;
        entity.StartDate = dto.StartDate;
        entity.EndDate = dto.EndDate;
        entity.GlobalFee = dto.GlobalFee;
        entity.Notes = dto.Notes;

        await _repository.UpdateAsync(entity, cancellationToken);
        return OperationResult<CareEpisodeDto>.Success(MapToDto(entity));
    }

    public async Task<OperationResult<CareEpisodeDto>> CompleteEpisodeAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var entity = await _repository.GetByIdAsync(id, cancellationToken);
        if (entity == null)
            return OperationResult<CareEpisodeDto>.Failure("Care episode not found");

        // Completing twice, or completing a cancelled episode, fails here.
        if (entity.Status != CareEpisodeStatus.Active)
            return OperationResult<CareEpisodeDto>.Failure("Episode is not active");

        entity.Status = CareEpisodeStatus.Completed;
        // Keeps a preset end date; otherwise stamps the local time of the machine running the
        // service.
        entity.EndDate ??= DateTime.Now;

        await _repository.UpdateAsync(entity, cancellationToken);
        return OperationResult<CareEpisodeDto>.Success(MapToDto(entity));
    }

    public async Task<OperationResult> CancelEpisodeAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var entity = await _repository.GetByIdAsync(id, cancellationToken);
        if (entity == null)
            return OperationResult.Failure("Care episode not found");

        // No status check: an already completed episode can still be cancelled, and cancelling
        // again just saves the same status.
        entity.Status = CareEpisodeStatus.Cancelled;
        await _repository.UpdateAsync(entity, cancellationToken);
        return OperationResult.Success();
    }

     /// <summary>
     /// InvoiceCount skips deleted invoices, and TotalBilled also keeps only statuses in
     /// InvoiceRevenue.BilledStatuses. Example: invoices of 100 (billed), 50 (deleted) and 30
     /// (status not billed) give a count of 2 and a total of 100. A null Invoices collection gives
     /// 0 for both.
     /// </summary>
     private static CareEpisodeDto MapToDto(CareEpisode entity) => new()
    {
        Id = entity.Id,
        PatientId = entity.PatientId,
        PatientName = entity.Patient?.Name,
        Name = entity.Name,
        Type = (int)entity.Type,
        TypeName = entity.Type.ToString(),
        StartDate = entity.StartDate,
        EndDate = entity.EndDate,
        GlobalFee = entity.GlobalFee,
        Status = (int)entity.Status,
        StatusName = entity.Status.ToString(),
        Notes = entity.Notes,
        InvoiceCount = entity.Invoices?.Count(i => !i.IsDeleted) ?? 0,
        TotalBilled = entity.Invoices?.Where(i => !i.IsDeleted && InvoiceRevenue.BilledStatuses.Contains(i.Status)).Sum(i => i.TotalAmount) ?? 0
    };
}
