/*
 * Manages the resources that bookings reserve through IBookingResourceRepository: listing all,
 * listing active ones, fetching one, creating, updating and deleting. Each method answers with an
 * OperationResult. Input checks run before the repository is touched, entities are built or
 * changed in place from the create/update DTO, and MapToDto turns every entity back into a DTO.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Rooms, chairs and equipment that bookings reserve. Like BillingPackageService, repository
/// errors reach the caller, and not-found is a plain failure message.
/// </summary>
public class BookingResourceService : IBookingResourceService
{
    private readonly IBookingResourceRepository _repository;

    public BookingResourceService(IBookingResourceRepository repository)
    {
        _repository = repository;
    }

    public async Task<OperationResult<IEnumerable<BookingResourceDto>>> GetAllResourcesAsync(CancellationToken cancellationToken = default)
    {
        var resources = await _repository.GetAllAsync(cancellationToken);
        // Sorts by the enum's numeric order, then by name. ToList materializes the result, so the
        // returned sequence is not re-mapped on each enumeration.
        return OperationResult<IEnumerable<BookingResourceDto>>.Success(resources
            .OrderBy(r => r.Type)
            .ThenBy(r => r.Name)
            .Select(MapToDto)
            .ToList());
    }

    public async Task<OperationResult<IEnumerable<BookingResourceDto>>> GetActiveResourcesAsync(CancellationToken cancellationToken = default)
    {
        var resources = await _repository.GetActiveResourcesAsync(cancellationToken);
        // Kept in whatever order the repository returns, unlike the full list.
        return OperationResult<IEnumerable<BookingResourceDto>>.Success(resources.Select(MapToDto).ToList());
    }

    public async Task<OperationResult<BookingResourceDto>> GetResourceByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var resource = await _repository.GetByIdAsync(id, cancellationToken);
        if (resource == null) return OperationResult<BookingResourceDto>.Failure("Resource not found");
        return OperationResult<BookingResourceDto>.Success(MapToDto(resource));
    }

    public async Task<OperationResult<BookingResourceDto>> CreateResourceAsync(BookingResourceCreateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        // A blank or whitespace-only name is refused. The stored name is trimmed, so "  Room 1 "
        // is saved as "Room 1".
        if (string.IsNullOrWhiteSpace(dto.Name)) return OperationResult<BookingResourceDto>.Failure("Resource name is required");

        // Every other field is copied as given; only the name is changed on the way in.
        var entity = new BookingResource
        {
            Name = dto.Name.Trim(),
            Type = (ResourceType)dto.Type,
            PropertiesJson = dto.PropertiesJson,
            BranchId = dto.BranchId,
            IsActive = dto.IsActive
        };

        await _repository.AddAsync(entity, cancellationToken);
        // The DTO is mapped after AddAsync, so it shows the values the entity holds once added.
        return OperationResult<BookingResourceDto>.Success(MapToDto(entity));
    }

    public async Task<OperationResult<BookingResourceDto>> UpdateResourceAsync(BookingResourceCreateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        // Both checks run before any repository call, so a request with no id or no name costs no
        // lookup.
        if (dto.Id == null) return OperationResult<BookingResourceDto>.Failure("Resource ID is required");
        if (string.IsNullOrWhiteSpace(dto.Name)) return OperationResult<BookingResourceDto>.Failure("Resource name is required");

        var entity = await _repository.GetByIdAsync(dto.Id.Value, cancellationToken);
        if (entity == null) return OperationResult<BookingResourceDto>.Failure("Resource not found");

        // Every field is overwritten, so the caller must send the whole resource, not just the
        // changes. For example, sending a null PropertiesJson clears the stored one.
        entity.Name = dto.Name.Trim();
        entity.Type = (ResourceType)dto.Type;
        entity.PropertiesJson = dto.PropertiesJson;
        entity.BranchId = dto.BranchId;
        entity.IsActive = dto.IsActive;

        await _repository.UpdateAsync(entity, cancellationToken);
        return OperationResult<BookingResourceDto>.Success(MapToDto(entity));
    }

    public async Task<OperationResult> DeleteResourceAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // The lookup comes first, so a missing id returns the "Resource not found" failure.
        // DeleteAsync itself receives only the id.
        var entity = await _repository.GetByIdAsync(id, cancellationToken);
        if (entity == null) return OperationResult.Failure("Resource not found");

        await _repository.DeleteAsync(id, cancellationToken);
        return OperationResult.Success();
    }

    /// <summary>
    /// Type goes out both as its int and as its name.
    /// </summary>
    private static BookingResourceDto MapToDto(BookingResource entity)
    {
        // One stateless mapping shared by every method above; the DTO's Type holds the enum's
        // numeric value.
        return new BookingResourceDto
        {
            Id = entity.Id,
            Name = entity.Name,
            Type = (int)entity.Type,
            TypeName = entity.Type.ToString(),
            PropertiesJson = entity.PropertiesJson,
            BranchId = entity.BranchId,
            IsActive = entity.IsActive
        };
    }
}
