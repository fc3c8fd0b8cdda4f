/*
 * Reads and writes treatment protocols and their steps through a repository, turning entities into
 * DTOs with MapProtocolToDto on every successful path. Each public method catches any exception
 * and returns its message as a failed OperationResult, while a missing protocol yields a not-found
 * error instead. Listing and lookup load Steps eagerly so the mapper has them to copy. Create
 * builds the whole step graph in one AddAsync call, and update changes only the protocol's own
 * fields.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class TreatmentProtocolService : ITreatmentProtocolService
{
    private readonly IRepository<TreatmentProtocol> _protocolRepo;
    private readonly IRepository<TreatmentProtocolStep> _stepRepo;

    public TreatmentProtocolService(
        IRepository<TreatmentProtocol> protocolRepo,
        IRepository<TreatmentProtocolStep> stepRepo)
    {
        _protocolRepo = protocolRepo;
        _stepRepo = stepRepo;
    }

    public async Task<OperationResult<IEnumerable<TreatmentProtocolDto>>> GetProtocolsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Only active protocols are listed, sorted by name; steps are not ordered here, so
            // they come back in whatever order the database returns them, unlike in
            // GetProtocolByIdAsync.
            var protocols = await _protocolRepo.Query()
                .Include(p => p.Steps)
                .Where(p => p.IsActive)
                .OrderBy(p => p.Name)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<TreatmentProtocolDto>>.Success(protocols.Select(MapProtocolToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<TreatmentProtocolDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<TreatmentProtocolDto>> GetProtocolByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // This lookup does not filter on IsActive, so an inactive protocol is still returned
            // by its id.
            var protocol = await _protocolRepo.Query()
                .Include(x => x.Steps.OrderBy(s => s.StepOrder)) // Order steps as they are loaded
                .FirstOrDefaultAsync(x => x.Id == id, cancellationToken);

            if (protocol == null)
            {
                // Absence is reported with AddNotFoundError on an empty result rather than through
                // Failure, keeping it apart from the exception path below.
                var result = new OperationResult<TreatmentProtocolDto>();
                result.AddNotFoundError("TreatmentProtocol");
                return result;
            }

            return OperationResult<TreatmentProtocolDto>.Success(MapProtocolToDto(protocol));
        }
        catch (Exception ex)
        {
            return OperationResult<TreatmentProtocolDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<TreatmentProtocolDto>> CreateProtocolAsync(TreatmentProtocolDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // Every new protocol starts at Version 1, and a null Steps list becomes an empty one;
            // step ids are not copied from the DTO, and IsActive is not set from it either.
            var entity = new TreatmentProtocol
            {
                Name = dto.Name,
                Description = dto.Description,
                Condition = dto.Condition,
                Version = 1,
                Steps = dto.Steps?.Select(s => new TreatmentProtocolStep
                {
                    StepOrder = s.StepOrder,
                    Title = s.Title,
                    Description = s.Description,
                    DaysFromStart = s.DaysFromStart,
                    StepType = s.StepType,
                    IsRequired = s.IsRequired
                }).ToList() ?? new List<TreatmentProtocolStep>()
            };

            var created = await _protocolRepo.AddAsync(entity, cancellationToken);
            // The DTO is mapped from the instance AddAsync returns, so its Id is whatever that
            // instance carries after the add.
            return OperationResult<TreatmentProtocolDto>.Success(MapProtocolToDto(created));
        }
        catch (Exception ex)
        {
            return OperationResult<TreatmentProtocolDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<TreatmentProtocolDto>> UpdateProtocolAsync(Guid id, TreatmentProtocolDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _protocolRepo.Query()
                .Include(p => p.Steps)
                .FirstOrDefaultAsync(p => p.Id == id, cancellationToken);

            if (entity == null)
            {
                var result = new OperationResult<TreatmentProtocolDto>();
                result.AddNotFoundError("TreatmentProtocol");
                return result;
            }

            // Only the protocol's own fields change: Steps are loaded but left untouched, and
            // Version keeps its stored value.
            entity.Name = dto.Name;
            entity.Description = dto.Description;
            entity.Condition = dto.Condition;
            entity.IsActive = dto.IsActive;
            // ModifiedAt is stamped in UTC on every update, even when no field value actually
            // differs.
            entity.ModifiedAt = DateTime.UtcNow;

            await _protocolRepo.UpdateAsync(entity, cancellationToken);
            return OperationResult<TreatmentProtocolDto>.Success(MapProtocolToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<TreatmentProtocolDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteProtocolAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // Unlike the lookups above, no not-found result is produced here; what DeleteAsync
            // does with an unknown id decides the outcome, and any exception it throws becomes a
            // failure message.
            await _protocolRepo.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// A null Steps collection maps to an empty list, so callers never receive null Steps; mapped
    /// steps keep the order of the loaded collection.
    /// </summary>
    private static TreatmentProtocolDto MapProtocolToDto(TreatmentProtocol p) => new()
    {
        Id = p.Id,
        Name = p.Name,
        Description = p.Description,
        Condition = p.Condition,
        IsActive = p.IsActive,
        Steps = p.Steps?.Select(s => new TreatmentProtocolStepDto
        {
            Id = s.Id,
            StepOrder = s.StepOrder,
            Title = s.Title,
            Description = s.Description,
            DaysFromStart = s.DaysFromStart,
            StepType = s.StepType,
            IsRequired = s.IsRequired
        }).ToList() ?? new List<TreatmentProtocolStepDto>()
    };
}
