/*
 * Serves clinic branch records through a generic repository, turning entities into ClinicBranchDto
 * objects and wrapping every outcome in an OperationResult. Each public method catches any
 * exception and returns it as a failure carrying only its message, so callers check the result
 * instead of catching. Reads map entities with MapBranchToDto. Writes copy DTO fields onto an
 * entity, hand it to the repository and map back what it holds. The injected repository is the
 * only shared state, so the methods need no particular call order.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations
{
    public class ClinicBranchService : ValmeRexBranchService
    {
        private readonly IRepository<ClinicBranch> _repository;

        public ClinicBranchService(IRepository<ClinicBranch> repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Returns every branch, active or not, ordered by name only.
        /// </summary>
        public async Task<OperationResult<IEnumerable<ClinicBranchDto>>> GetBranchesAsync(
            CancellationToken cancellationToken = default)
        {
            try
            {
                var branches = await _repository.Query()
                    .OrderBy(b => b.Name)
                    .ToListAsync(cancellationToken);

                // Select is lazy: MapBranchToDto runs when the caller enumerates the result, over
                // the list already loaded by ToListAsync, so no further database work happens
                // then.
                return OperationResult<IEnumerable<ClinicBranchDto>>.Success(
                    branches.Select(MapBranchToDto));
            }
            catch (Exception ex)
            {
                return OperationResult<IEnumerable<ClinicBranchDto>>.Failure(ex.Message);
            }
        }

        // Active branches only. The main branch sorts first, then the rest
        // alphabetically.
        public async Task<OperationResult<List<ClinicBranchDto>>> GetActiveBranchesAsync(
            CancellationToken cancellationToken = default)
        {
            try
            {
                // OrderByDescending on a bool puts true first, so branches "Zeta" (main), "Beta"
                // and "Alpha" come back as Zeta, Alpha, Beta.
                var branches = await _repository.Query()
                    .Where(b => b.IsActive)
                    .OrderByDescending(b => b.IsMainBranch)
                    .ThenBy(b => b.Name)
                    .ToListAsync(cancellationToken);

                return OperationResult<List<ClinicBranchDto>>.Success(
                    branches.Select(MapBranchToDto).ToList());
            }
            catch (Exception ex)
            {
                return OperationResult<List<ClinicBranchDto>>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<ClinicBranchDto>> GetBranchByIdAsync(
            Guid id, CancellationToken cancellationToken = default)
        {
            try
            {
                var branch = await _repository.GetByIdAsync(id, cancellationToken);
                // A missing branch is reported through AddNotFoundError on a fresh result rather
                // than through Failure, so callers can tell not-found apart from an exception
                // message.
                if (branch == null)
                {
                    var result = new OperationResult<ClinicBranchDto>();
                    result.AddNotFoundError(nameof(ClinicBranch));
                    return result;
                }

                return OperationResult<ClinicBranchDto>.Success(MapBranchToDto(branch));
            }
            catch (Exception ex)
            {
                return OperationResult<ClinicBranchDto>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<ClinicBranchDto>> CreateBranchAsync(
            ClinicBranchDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                // Id and IsActive are not taken from the DTO, so both come from the entity's own
                // defaults or from the repository.
                var branch = new ClinicBranch
                {
                    Name = dto.Name,
                    Address = dto.Address,
                    Phone = dto.Phone,
                    Email = dto.Email,
                    City = dto.City,
                    Region = dto.Region,
                    IsMainBranch = dto.IsMainBranch,
                    ManagerName = dto.ManagerName,
                    ManagerEmployeeId = dto.ManagerEmployeeId
                };

                var added = await _repository.AddAsync(branch, cancellationToken);
                // Mapping the entity returned by AddAsync, not the local one, lets the result show
                // any values the repository set, such as the Id.
                return OperationResult<ClinicBranchDto>.Success(MapBranchToDto(added));
            }
            catch (Exception ex)
            {
                return OperationResult<ClinicBranchDto>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<ClinicBranchDto>> UpdateBranchAsync(
            Guid id, ClinicBranchDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                var entity = await _repository.GetByIdAsync(id, cancellationToken);
                if (entity == null)
                {
                    var result = new OperationResult<ClinicBranchDto>();
                    result.AddNotFoundError(nameof(ClinicBranch));
                    return result;
                }

                // Every editable field is overwritten from the DTO, nulls included, so callers
                // must send the full branch and not only the fields they changed.
                entity.Name = dto.Name;
                entity.Address = dto.Address;
                entity.Phone = dto.Phone;
                entity.Email = dto.Email;
                entity.City = dto.City;
                entity.Region = dto.Region;
                entity.IsMainBranch = dto.IsMainBranch;
                entity.ManagerName = dto.ManagerName;
                entity.ManagerEmployeeId = dto.ManagerEmployeeId;
                // Unlike creation, update does take IsActive from the DTO, which is how a branch
                // is deactivated or reactivated.
                entity.IsActive = dto.IsActive;
                entity.ModifiedAt = DateTime.UtcNow;

                await _repository.UpdateAsync(entity, cancellationToken);
                return OperationResult<ClinicBranchDto>.Success(MapBranchToDto(entity));
            }
            catch (Exception ex)
            {
                return OperationResult<ClinicBranchDto>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult> DeleteBranchAsync(
            Guid id, CancellationToken cancellationToken = default)
        {
            try
            {
                // No lookup comes before the delete; success is returned whenever DeleteAsync does
                // not throw, so handling of an unknown id is left to the repository.
                await _repository.DeleteAsync(id, cancellationToken);
                return OperationResult.Success();
            }
            catch (Exception ex)
            {
                return OperationResult.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Used by every read and write path, so all results carry the same fields, including Id
        /// and IsActive.
        /// </summary>
        private static ClinicBranchDto MapBranchToDto(ClinicBranch b) => new()
        {
            Id = b.Id,
            Name = b.Name,
            Address = b.Address,
            Phone = b.Phone,
            Email = b.Email,
            City = b.City,
            Region = b.Region,
            IsMainBranch = b.IsMainBranch,
            IsActive = b.IsActive,
            ManagerName = b.ManagerName,
            ManagerEmployeeId = b.ManagerEmployeeId
        };
    }
}
