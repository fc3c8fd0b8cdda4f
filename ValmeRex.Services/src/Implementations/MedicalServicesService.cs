/*
 * Manages the medical service catalogue by querying and changing the MedicalServices set on the
 * clinic DbContext directly. The read and search methods project rows into MedicalServiceDto
 * inside the query and sort them by Category, then Name. Create and update save their changes and
 * then re-read the row through GetServiceByIdAsync, so the caller receives what was stored. Most
 * methods wrap failures in an OperationResult whose message names the operation.
 * GetServiceCategoriesAsync instead returns a plain list and lets exceptions reach the caller.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class MedicalServicesService : IMedicalServicesService
{
    private readonly ClinicDbContext _context;

    public MedicalServicesService(ClinicDbContext context)
    {
        _context = context;
    }

    public async Task<OperationResult<IEnumerable<DTOs.MedicalServiceDto>>> GetAllServicesAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Because Select runs inside the query, EF Core fetches only the mapped columns and
            // does not track the resulting DTOs.
            var services = await _context.MedicalServices
                .OrderBy(s => s.Category)
                .ThenBy(s => s.Name)
                .Select(s => new DTOs.MedicalServiceDto
                {
                    Id = s.Id,
                    Name = s.Name,
                    Price = s.Price,
                    Description = s.Description,
                    Category = s.Category,
                    IsActive = s.IsActive,
                    Code = s.Code,
                    DurationMinutes = s.DurationMinutes
                })
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<DTOs.MedicalServiceDto>>.Success(services);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<DTOs.MedicalServiceDto>>.Failure("Failed to get services: " + ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<DTOs.MedicalServiceDto>>> GetActiveServicesAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Uses the same projection and ordering as GetAllServicesAsync, with inactive services
            // filtered out in the database query.
            var services = await _context.MedicalServices
                .Where(s => s.IsActive)
                .OrderBy(s => s.Category)
                .ThenBy(s => s.Name)
                .Select(s => new DTOs.MedicalServiceDto
                {
                    Id = s.Id,
                    Name = s.Name,
                    Price = s.Price,
                    Description = s.Description,
                    Category = s.Category,
                    IsActive = s.IsActive,
                    Code = s.Code,
                    DurationMinutes = s.DurationMinutes
                })
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<DTOs.MedicalServiceDto>>.Success(services);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<DTOs.MedicalServiceDto>>.Failure("Failed to get active services: " + ex.Message);
        }
    }

    public async Task<OperationResult<DTOs.MedicalServiceDto>> GetServiceByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var service = await _context.MedicalServices
                .FirstOrDefaultAsync(s => s.Id == id, cancellationToken);

            // A missing id becomes a Failure with the text "Service not found". The create and
            // update paths return this result unchanged if their re-read finds nothing.
            if (service == null)
            {
                return OperationResult<DTOs.MedicalServiceDto>.Failure("Service not found");
            }

            return OperationResult<DTOs.MedicalServiceDto>.Success(new DTOs.MedicalServiceDto
            {
                Id = service.Id,
                Name = service.Name,
                Price = service.Price,
                Description = service.Description,
                Category = service.Category,
                IsActive = service.IsActive,
                Code = service.Code,
                DurationMinutes = service.DurationMinutes
            });
        }
        catch (Exception ex)
        {
            return OperationResult<DTOs.MedicalServiceDto>.Failure("Failed to get service: " + ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<DTOs.MedicalServiceDto>>> SearchServicesAsync(string? searchTerm, CancellationToken cancellationToken = default)
    {
        try
        {
            // AsQueryable lets the optional filter be added before the shared ordering and
            // projection.
            var query = _context.MedicalServices.AsQueryable();

            // A null, empty or whitespace-only term applies no filter, so every service is
            // returned, active or not.
            if (!string.IsNullOrWhiteSpace(searchTerm))
            {
                // Lowercasing both the term and the columns gives a case-insensitive substring
                // match. For example, "Cardio" becomes "cardio" and matches a Name of "Cardiology
                // Consult". The null checks skip rows whose optional Category or Description is
                // null.
                searchTerm = searchTerm.ToLower();
                query = query.Where(s =>
                    s.Name.ToLower().Contains(searchTerm) ||
                    (s.Category != null && s.Category.ToLower().Contains(searchTerm)) ||
                    (s.Description != null && s.Description.ToLower().Contains(searchTerm)));
            }

            var services = await query
                .OrderBy(s => s.Category)
                .ThenBy(s => s.Name)
                .Select(s => new DTOs.MedicalServiceDto
                {
                    Id = s.Id,
                    Name = s.Name,
                    Price = s.Price,
                    Description = s.Description,
                    Category = s.Category,
                    IsActive = s.IsActive,
                    Code = s.Code,
                    DurationMinutes = s.DurationMinutes
                })
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<DTOs.MedicalServiceDto>>.Success(services);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<DTOs.MedicalServiceDto>>.Failure("Failed to search services: " + ex.Message);
        }
    }

    public async Task<OperationResult<DTOs.MedicalServiceDto>> CreateServiceAsync(DTOs.MedicalServiceCreateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // The Id is generated here rather than by the database, so it is known for the re-read
            // after SaveChangesAsync. Any Id carried in the DTO is ignored.
            var service = new Data.Models.MedicalService
            {
                Id = Guid.NewGuid(),
                Name = dto.Name,
                Price = dto.Price,
                Description = dto.Description,
                Category = dto.Category,
                IsActive = dto.IsActive,
                Code = dto.Code,
                DurationMinutes = dto.DurationMinutes
            };

            _context.MedicalServices.Add(service);
            await _context.SaveChangesAsync(cancellationToken);

            // The re-read returns the stored values. If that lookup fails, its own failure result
            // and message are returned instead of this method's "Failed to create service" text.
            return await GetServiceByIdAsync(service.Id, cancellationToken);
        }
        catch (Exception ex)
        {
            return OperationResult<DTOs.MedicalServiceDto>.Failure("Failed to create service: " + ex.Message);
        }
    }

    public async Task<OperationResult<DTOs.MedicalServiceDto>> UpdateServiceAsync(DTOs.MedicalServiceCreateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // An update needs an Id in the DTO, because the same DTO type serves creation, where
            // CreateServiceAsync ignores Id.
            if (!dto.Id.HasValue)
            {
                return OperationResult<DTOs.MedicalServiceDto>.Failure("Service ID is required for update");
            }

            // FindAsync returns an instance the context already tracks, or otherwise queries by
            // primary key. The entity it returns is tracked, so the assignments below are saved by
            // SaveChangesAsync without an explicit Update call.
            var service = await _context.MedicalServices.FindAsync(new object[] { dto.Id.Value }, cancellationToken);

            if (service == null)
            {
                return OperationResult<DTOs.MedicalServiceDto>.Failure("Service not found");
            }

            service.Name = dto.Name;
            service.Price = dto.Price;
            service.Description = dto.Description;
            service.Category = dto.Category;
            service.IsActive = dto.IsActive;
            service.Code = dto.Code;
            service.DurationMinutes = dto.DurationMinutes;

            await _context.SaveChangesAsync(cancellationToken);

            return await GetServiceByIdAsync(service.Id, cancellationToken);
        }
        catch (Exception ex)
        {
            return OperationResult<DTOs.MedicalServiceDto>.Failure("Failed to update service: " + ex.Message);
        }
    }

    public async Task<OperationResult> DeleteServiceAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // Looking the row up first means a missing id returns "Service not found" instead of
            // Remove being handed null.
            var service = await _context.MedicalServices.FindAsync(new object[] { id }, cancellationToken);

            if (service == null)
            {
                return OperationResult.Failure("Service not found");
            }

            _context.MedicalServices.Remove(service);
            await _context.SaveChangesAsync(cancellationToken);

            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure("Failed to delete service: " + ex.Message);
        }
    }

    /// <summary>
    /// There is no try/catch here, so database errors reach the caller instead of becoming a
    /// failure result. Null categories are dropped before Distinct, which makes the null-forgiving
    /// Category! hold, and the distinct names are returned in ascending order.
    /// </summary>
    public async Task<IEnumerable<string>> GetServiceCategoriesAsync(CancellationToken cancellationToken = default)
    {
        return await _context.MedicalServices
            .Where(s => s.Category != null)
            .Select(s => s.Category!)
            .Distinct()
            .OrderBy(c => c)
            .ToListAsync(cancellationToken);
    }
}
