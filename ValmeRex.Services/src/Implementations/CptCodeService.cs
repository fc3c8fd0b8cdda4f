/*
 * Manages billing procedure codes stored through a generic repository and exposes search, create,
 * update and delete operations that map entities to and from DTOs. Each method catches any
 * exception and returns it as a failed OperationResult carrying the exception message, so callers
 * inspect the result rather than catching errors themselves.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class CptCodeService : ICptCodeService
{
    private readonly IRepository<CptCode> _repository;

    public CptCodeService(IRepository<CptCode> repository)
    {
        _repository = repository;
    }

    public async Task<OperationResult<IEnumerable<CptCodeDto>>> SearchCodesAsync(string? searchTerm, CancellationToken cancellationToken = default)
    {
        try
        {
            // Only active codes are searchable, so a code set inactive through UpdateCodeAsync
            // drops out of every search.
            var query = _repository.Query().Where(c => c.IsActive);

            // A null, empty or whitespace-only term skips filtering and returns all active codes,
            // still capped below.
            if (!string.IsNullOrWhiteSpace(searchTerm))
            {
                // A term such as "992" matches any code or description containing that substring.
                query = query.Where(c => c.Code.Contains(searchTerm) || c.Description.Contains(searchTerm));
            }

            // Sorting by code before Take(100) makes the cap keep the first hundred codes in code
            // order, and the query runs here, so a database error is caught below.
            var codes = await query.OrderBy(c => c.Code).Take(100).ToListAsync(cancellationToken);

            // The projection runs over the in-memory list when the caller enumerates the result.
            var dtos = codes.Select(c => new CptCodeDto
            {
                Id = c.Id,
                Code = c.Code,
                Description = c.Description,
                Category = c.Category,
                StandardFee = c.StandardFee,
                IsActive = c.IsActive
            });

            return OperationResult<IEnumerable<CptCodeDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<CptCodeDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<CptCodeDto>> CreateCodeAsync(CptCodeDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = new CptCode
            {
                Code = dto.Code,
                Description = dto.Description,
                Category = dto.Category,
                StandardFee = dto.StandardFee
            };

            // The Id in the returned DTO comes from the entity handed back by AddAsync, not from
            // the incoming DTO.
            var created = await _repository.AddAsync(entity, cancellationToken);
            return OperationResult<CptCodeDto>.Success(new CptCodeDto
            {
                Id = created.Id,
                Code = created.Code,
                Description = created.Description,
                Category = created.Category,
                StandardFee = created.StandardFee,
                IsActive = true
            });
        }
        catch (Exception ex)
        {
            return OperationResult<CptCodeDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<CptCodeDto>> UpdateCodeAsync(Guid id, CptCodeDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _repository.GetByIdAsync(id, cancellationToken);
            // A missing id produces a not-found result instead of an exception.
            if (entity == null)
            {
                var notFound = new OperationResult<CptCodeDto>();
                notFound.AddNotFoundError("CptCode");
                return notFound;
            }

            entity.Code = dto.Code;
            entity.Description = dto.Description;
            entity.Category = dto.Category;
            entity.StandardFee = dto.StandardFee;
            // IsActive is copied from the DTO, so an update can deactivate or reactivate a code.
            entity.IsActive = dto.IsActive;
            // The modification time is recorded in UTC.
            entity.ModifiedAt = DateTime.UtcNow;

            await _repository.UpdateAsync(entity, cancellationToken);
            return OperationResult<CptCodeDto>.Success(new CptCodeDto
            {
                Id = entity.Id,
                Code = entity.Code,
                Description = entity.Description,
                Category = entity.Category,
                StandardFee = entity.StandardFee,
                IsActive = entity.IsActive
            });
        }
        catch (Exception ex)
        {
            return OperationResult<CptCodeDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteCodeAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // No lookup precedes the delete, so an unknown id is handled however DeleteAsync
            // handles it, and any exception it throws becomes a failure result.
            await _repository.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }
}
