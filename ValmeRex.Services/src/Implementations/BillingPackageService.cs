/*
 * Exposes billing package read, create, update and delete operations over a repository, converting
 * between BillingPackage entities and DTOs. Each method hands storage to the injected
 * IBillingPackageRepository and maps results through MapToDto. The DTO's ClinicType travels as an
 * int and is cast to and from the ClinicType enum here. No exceptions are caught, so repository
 * errors reach the caller, while a missing package becomes a Failure result.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class BillingPackageService : IBillingPackageService
{
    /// <summary>
    /// The only dependency; all persistence, including choosing which packages count as active, is
    /// left to it.
    /// </summary>
    private readonly IBillingPackageRepository _repository;

    public BillingPackageService(IBillingPackageRepository repository)
    {
        _repository = repository;
    }

    public async Task<OperationResult<IEnumerable<BillingPackageDto>>> GetAllPackagesAsync(CancellationToken cancellationToken = default)
    {
        var packages = await _repository.GetAllAsync(cancellationToken);
        return OperationResult<IEnumerable<BillingPackageDto>>.Success(packages.Select(MapToDto));
    }

    public async Task<OperationResult<IEnumerable<BillingPackageDto>>> GetActivePackagesAsync(CancellationToken cancellationToken = default)
    {
        var packages = await _repository.GetActivePackagesAsync(cancellationToken);
        return OperationResult<IEnumerable<BillingPackageDto>>.Success(packages.Select(MapToDto));
    }

    public async Task<OperationResult<BillingPackageDto>> GetPackageByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var package = await _repository.GetByIdAsync(id, cancellationToken);
        // A null lookup is reported as a Failure result rather than an exception.
        if (package == null) return OperationResult<BillingPackageDto>.Failure("Package not found");
        return OperationResult<BillingPackageDto>.Success(MapToDto(package));
    }

    public async Task<OperationResult<BillingPackageDto>> CreatePackageAsync(BillingPackageCreateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        // Id is not set here; the DTO built after AddAsync carries whatever Id the entity holds
        // once the repository returns. A DTO ClinicType of 3 becomes (ClinicType)3, and null stays
        // null.
        var entity = new BillingPackage
        {
            Name = dto.Name,
            Description = dto.Description,
            SessionCount = dto.SessionCount,
            Price = dto.Price,
            ValidityDays = dto.ValidityDays,
            ClinicType = dto.ClinicType.HasValue ? (ClinicType)dto.ClinicType.Value : null,
            IsActive = dto.IsActive
        };

        await _repository.AddAsync(entity, cancellationToken);
        return OperationResult<BillingPackageDto>.Success(MapToDto(entity));
    }

    public async Task<OperationResult<BillingPackageDto>> UpdatePackageAsync(BillingPackageCreateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        // Updates are keyed by dto.Id, so a DTO without one is rejected before any lookup.
        if (dto.Id == null) return OperationResult<BillingPackageDto>.Failure("Package ID is required");

        var entity = await _repository.GetByIdAsync(dto.Id.Value, cancellationToken);
        if (entity == null) return OperationResult<BillingPackageDto>.Failure("Package not found");

        // Every field is overwritten, so a null value in the DTO, such as ClinicType, clears the
        // stored one instead of being skipped.
        entity.Name = dto.Name;
        entity.Description = dto.Description;
        entity.SessionCount = dto.SessionCount;
        entity.Price = dto.Price;
        entity.ValidityDays = dto.ValidityDays;
        entity.ClinicType = dto.ClinicType.HasValue ? (ClinicType)dto.ClinicType.Value : null;
        entity.IsActive = dto.IsActive;

        await _repository.UpdateAsync(entity, cancellationToken);
        return OperationResult<BillingPackageDto>.Success(MapToDto(entity));
    }

    public async Task<OperationResult> DeletePackageAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Success is returned once the repository call completes; this method does not check
        // whether the id existed.
        await _repository.DeleteAsync(id, cancellationToken);
        return OperationResult.Success();
    }

    /// <summary>
    /// ClinicType goes out twice, as its numeric value and as the enum member's name; both are null
    /// when the package has no clinic type.
    /// </summary>
    private static BillingPackageDto MapToDto(BillingPackage entity)
    {
        return new BillingPackageDto
        {
            Id = entity.Id,
            Name = entity.Name,
            Description = entity.Description,
            SessionCount = entity.SessionCount,
            Price = entity.Price,
            ValidityDays = entity.ValidityDays,
            ClinicType = entity.ClinicType.HasValue ? (int)entity.ClinicType.Value : null,
            ClinicTypeName = entity.ClinicType?.ToString(),
            IsActive = entity.IsActive
        };
    }
}
