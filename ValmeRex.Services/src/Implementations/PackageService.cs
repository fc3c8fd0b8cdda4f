/*
 * Manages a clinic's service packages and the packages patients buy from them. A catalogue package
 * bundles medical services with a price, session count and optional validity period; a purchase
 * turns one into a per-patient record with an expiry date and a remaining-session count. Using a
 * session lowers that count, moves the status forward and logs a usage row. Every public method
 * catches any exception and returns it as a failed result carrying the exception message. Write
 * methods that return a DTO read the row back with its related entities loaded, so the mapped
 * names are filled in.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class PackageService : IPackageService
{
    /// <summary>
    /// Repositories for catalogue packages, their service items, purchased patient packages and
    /// session-usage records. All are injected and shared by the methods below.
    /// </summary>
    private readonly IRepository<ServicePackage> _packageRepository;
    private readonly IRepository<ServicePackageItem> _packageItemRepository;
    private readonly IRepository<PatientPackage> _patientPackageRepository;
    private readonly IRepository<PackageSessionUsage> _usageRepository;
    /// <summary>
    /// Read directly only by PurchasePackageAsync, which looks the package up in BillingPackages
    /// instead of going through _packageRepository.
    /// </summary>
    private readonly ClinicDbContext _context;

    public PackageService(
        IRepository<ServicePackage> packageRepository,
        IRepository<ServicePackageItem> packageItemRepository,
        IRepository<PatientPackage> patientPackageRepository,
        IRepository<PackageSessionUsage> usageRepository,
        ClinicDbContext context)
    {
        _packageRepository = packageRepository;
        _packageItemRepository = packageItemRepository;
        _patientPackageRepository = patientPackageRepository;
        _usageRepository = usageRepository;
        _context = context;
    }

    /// <summary>
    /// Returns every package, active or not, sorted by name. Items and each item's MedicalService
    /// are eager-loaded so MapPackageToDto can fill in the service names.
    /// </summary>
    public async Task<OperationResult<IEnumerable<ServicePackageDto>>> GetAllPackagesAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var packages = await _packageRepository.Query()
                .Include(p => p.Items).ThenInclude(i => i.MedicalService)
                .OrderBy(p => p.Name)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<ServicePackageDto>>.Success(packages.Select(MapPackageToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ServicePackageDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ServicePackageDto>> GetPackageByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var package = await _packageRepository.Query()
                .Include(p => p.Items).ThenInclude(i => i.MedicalService)
                .FirstOrDefaultAsync(p => p.Id == id, cancellationToken);

            // A missing id produces a not-found error through AddNotFoundError rather than a
            // Failure message. Callers can tell the two cases apart.
            if (package == null)
            {
                var result = new OperationResult<ServicePackageDto>();
                result.AddNotFoundError("ServicePackage");
                return result;
            }

            return OperationResult<ServicePackageDto>.Success(MapPackageToDto(package));
        }
        catch (Exception ex)
        {
            return OperationResult<ServicePackageDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ServicePackageDto>> CreatePackageAsync(ServicePackageDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // New packages always start active. Name is trimmed without a null check, so a null
            // Name throws and is returned as a failure. A null Description or Category stays null.
            var package = new ServicePackage
            {
                Name = dto.Name.Trim(),
                Description = dto.Description?.Trim(),
                Price = dto.Price,
                OriginalPrice = dto.OriginalPrice,
                TotalSessions = dto.TotalSessions,
                ValidityDays = dto.ValidityDays,
                IsActive = true,
                Category = dto.Category?.Trim()
            };

            // The Id of the returned entity becomes each item's foreign key, so the package must
            // be added before any of its items.
            var created = await _packageRepository.AddAsync(package, cancellationToken);

            // Items are added one by one exactly as given. An empty list gives a package with no
            // items, and a repeated MedicalServiceId becomes a separate row.
            foreach (var item in dto.Items)
            {
                var packageItem = new ServicePackageItem
                {
                    ServicePackageId = created.Id,
                    MedicalServiceId = item.MedicalServiceId,
                    Quantity = item.Quantity
                };
                await _packageItemRepository.AddAsync(packageItem, cancellationToken);
            }

            // Reads the package back with items and services loaded for the DTO. The
            // null-forgiving operator assumes the just-added row is found.
            var result = await _packageRepository.Query()
                .Include(p => p.Items).ThenInclude(i => i.MedicalService)
                .FirstOrDefaultAsync(p => p.Id == created.Id, cancellationToken);

            return OperationResult<ServicePackageDto>.Success(MapPackageToDto(result!));
        }
        catch (Exception ex)
        {
            return OperationResult<ServicePackageDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ServicePackageDto>> UpdatePackageAsync(ServicePackageDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // Items are included so the existing rows can be listed for removal below.
            // MedicalService is not needed until the final read.
            var package = await _packageRepository.Query()
                .Include(p => p.Items)
                .FirstOrDefaultAsync(p => p.Id == dto.Id, cancellationToken);

            if (package == null)
            {
                var result = new OperationResult<ServicePackageDto>();
                result.AddNotFoundError("ServicePackage");
                return result;
            }

            package.Name = dto.Name.Trim();
            package.Description = dto.Description?.Trim();
            package.Price = dto.Price;
            package.OriginalPrice = dto.OriginalPrice;
            package.TotalSessions = dto.TotalSessions;
            package.ValidityDays = dto.ValidityDays;
            package.IsActive = dto.IsActive;
            package.Category = dto.Category?.Trim();
            package.ModifiedAt = DateTime.UtcNow;

            // All scalar fields are copied from the DTO, including IsActive, so an update can
            // reactivate a package that DeletePackageAsync switched off. ModifiedAt is stamped in
            // UTC.
            await _packageRepository.UpdateAsync(package, cancellationToken);

            // Update items
            foreach (var existing in package.Items.ToList())
            {
                // Items are replaced wholesale: each old item is deleted by Id and the DTO's items
                // are added as new rows, so old item Ids are not kept. ToList takes a snapshot so
                // the loop does not walk the live collection while deleting.
                await _packageItemRepository.DeleteAsync(existing.Id, cancellationToken);
            }

            foreach (var item in dto.Items)
            {
                await _packageItemRepository.AddAsync(new ServicePackageItem
                {
                    ServicePackageId = package.Id,
                    MedicalServiceId = item.MedicalServiceId,
                    Quantity = item.Quantity
                }, cancellationToken);
            }

            // Same read-back as in CreatePackageAsync, so the returned item list shows the newly
            // added rows with their service names.
            var updated = await _packageRepository.Query()
                .Include(p => p.Items).ThenInclude(i => i.MedicalService)
                .FirstOrDefaultAsync(p => p.Id == package.Id, cancellationToken);

            return OperationResult<ServicePackageDto>.Success(MapPackageToDto(updated!));
        }
        catch (Exception ex)
        {
            return OperationResult<ServicePackageDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Deleting only sets IsActive to false. The package and its items stay stored and are still
    /// returned by GetAllPackagesAsync and GetPackageByIdAsync.
    /// </summary>
    public async Task<OperationResult> DeletePackageAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var package = await _packageRepository.GetByIdAsync(id, cancellationToken);
            if (package == null)
            {
                var result = new OperationResult();
                result.AddNotFoundError("ServicePackage");
                return result;
            }

            package.IsActive = false;
            package.ModifiedAt = DateTime.UtcNow;
            await _packageRepository.UpdateAsync(package, cancellationToken);

            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Lists one patient's purchases, newest PurchaseDate first. Patient and Package are loaded so
    /// the DTO carries both names; an unknown patient gives an empty list.
    /// </summary>
    public async Task<OperationResult<IEnumerable<PatientPackageDto>>> GetPatientPackagesAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            var packages = await _patientPackageRepository.Query()
                .Include(pp => pp.Patient)
                .Include(pp => pp.Package)
                .Where(pp => pp.PatientId == patientId)
                .OrderByDescending(pp => pp.PurchaseDate)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<PatientPackageDto>>.Success(packages.Select(MapPatientPackageToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<PatientPackageDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<PatientPackageDto>> PurchasePackageAsync(PatientPackageCreateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // Unlike the other lookups, a missing package here returns a plain Failure message
            // rather than a not-found error.
            var package = await _context.BillingPackages.FirstOrDefaultAsync(p => p.Id == dto.ServicePackageId, cancellationToken);
            
            if (package == null)
            {
                return OperationResult<PatientPackageDto>.Failure("Package not found");
            }

            // For example, ValidityDays 30 gives an expiry 30 days after the local purchase time,
            // while null ValidityDays means no expiry. RemainingSessions starts at the package's
            // SessionCount and the status starts as Active.
            var patientPackage = new PatientPackage
            {
                PatientId = dto.PatientId,
                PackageId = dto.ServicePackageId,
                PurchaseDate = DateTime.Now,
                ExpiryDate = package.ValidityDays.HasValue
                    ? DateTime.Now.AddDays(package.ValidityDays.Value)
                    : null,
                RemainingSessions = package.SessionCount,
                Status = PackageStatus.Active,
                Notes = dto.Notes?.Trim()
            };

            var created = await _patientPackageRepository.AddAsync(patientPackage, cancellationToken);

            // Reads the new row back with Patient and Package so the DTO shows names and the
            // session total.
            var result = await _patientPackageRepository.Query()
                .Include(pp => pp.Patient)
                .Include(pp => pp.Package)
                .FirstOrDefaultAsync(pp => pp.Id == created.Id, cancellationToken);

            return OperationResult<PatientPackageDto>.Success(MapPatientPackageToDto(result!));
        }
        catch (Exception ex)
        {
            return OperationResult<PatientPackageDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Checks run in a fixed order: the record exists, it is Active, it has not expired, and
    /// sessions remain. Only then is a session taken off.
    /// </summary>
    public async Task<OperationResult<PatientPackageDto>> UseSessionAsync(Guid patientPackageId, Guid? examinationId = null, CancellationToken cancellationToken = default)
    {
        try
        {
            var patientPackage = await _patientPackageRepository.GetByIdAsync(patientPackageId, cancellationToken);
            if (patientPackage == null)
            {
                var result = new OperationResult<PatientPackageDto>();
                result.AddNotFoundError("PatientPackage");
                return result;
            }

            // Expired, Completed or Cancelled records are rejected without being changed.
            if (patientPackage.Status != PackageStatus.Active)
            {
                return OperationResult<PatientPackageDto>.Failure("Package is not active");
            }

            // Expiry is compared with local time. An overdue record is saved as Expired before
            // failing, so later calls stop at the status check above.
            if (patientPackage.ExpiryDate.HasValue && patientPackage.ExpiryDate.Value < DateTime.Now)
            {
                patientPackage.Status = PackageStatus.Expired;
                await _patientPackageRepository.UpdateAsync(patientPackage, cancellationToken);
                return OperationResult<PatientPackageDto>.Failure("Package has expired");
            }

            // A count of zero or less marks the record Completed and saves it before failing.
            if (patientPackage.RemainingSessions <= 0)
            {
                patientPackage.Status = PackageStatus.Completed;
                await _patientPackageRepository.UpdateAsync(patientPackage, cancellationToken);
                return OperationResult<PatientPackageDto>.Failure("No sessions remaining");
            }

            // Example: with RemainingSessions 1 the count drops to 0 and the status becomes
            // Completed in the same save. The call still succeeds.
            patientPackage.RemainingSessions--;
            if (patientPackage.RemainingSessions == 0)
            {
                patientPackage.Status = PackageStatus.Completed;
            }
            patientPackage.ModifiedAt = DateTime.UtcNow;
            // After this save, a usage row is written that links the examination id, or null when
            // none was passed, with a local timestamp.
            await _patientPackageRepository.UpdateAsync(patientPackage, cancellationToken);

            // Record usage
            await _usageRepository.AddAsync(new PackageSessionUsage
            {
                PatientPackageId = patientPackageId,
                ExaminationId = examinationId,
                UsageDate = DateTime.Now
            }, cancellationToken);

            // Reads the record back with Patient and Package so SessionsUsed can be worked out
            // from the package's session count.
            var updated = await _patientPackageRepository.Query()
                .Include(p => p.Patient)
                .Include(p => p.Package)
                .FirstOrDefaultAsync(p => p.Id == patientPackageId, cancellationToken);

            return OperationResult<PatientPackageDto>.Success(MapPatientPackageToDto(updated!));
        }
        catch (Exception ex)
        {
            return OperationResult<PatientPackageDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Sets Cancelled whatever the current status and gives no sessions back. UseSessionAsync then
    /// rejects the package at its status check.
    /// </summary>
    public async Task<OperationResult> CancelPackageAsync(Guid patientPackageId, CancellationToken cancellationToken = default)
    {
        try
        {
            var patientPackage = await _patientPackageRepository.GetByIdAsync(patientPackageId, cancellationToken);
            if (patientPackage == null)
            {
                var result = new OperationResult();
                result.AddNotFoundError("PatientPackage");
                return result;
            }

            patientPackage.Status = PackageStatus.Cancelled;
            patientPackage.ModifiedAt = DateTime.UtcNow;
            await _patientPackageRepository.UpdateAsync(patientPackage, cancellationToken);

            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Projects a catalogue package and its items. MedicalServiceName is null for any item whose
    /// MedicalService was not loaded.
    /// </summary>
    private static ServicePackageDto MapPackageToDto(ServicePackage p) => new()
    {
        Id = p.Id,
        Name = p.Name,
        Description = p.Description,
        Price = p.Price,
        OriginalPrice = p.OriginalPrice,
        TotalSessions = p.TotalSessions,
        ValidityDays = p.ValidityDays,
        IsActive = p.IsActive,
        Category = p.Category,
        Items = p.Items.Select(i => new ServicePackageItemDto
        {
            Id = i.Id,
            MedicalServiceId = i.MedicalServiceId,
            MedicalServiceName = i.MedicalService?.Name,
            Quantity = i.Quantity
        }).ToList()
    };

    /// <summary>
    /// The session total is Package.SessionCount when Package is loaded and the record's own
    /// TotalSessions otherwise. For example, a total of 10 with 7 remaining gives SessionsUsed 3,
    /// and a total of 0 gives 0. Status is sent as its integer value.
    /// </summary>
    private static PatientPackageDto MapPatientPackageToDto(PatientPackage pp) => new()
    {
        Id = pp.Id,
        PatientId = pp.PatientId,
        PatientName = pp.Patient?.Name,
        ServicePackageId = pp.PackageId,
        PackageName = pp.Package?.Name,
        PurchaseDate = pp.PurchaseDate,
        ExpiryDate = pp.ExpiryDate,
        SessionsUsed = (pp.Package?.SessionCount ?? pp.TotalSessions) > 0 ? (pp.Package?.SessionCount ?? pp.TotalSessions) - pp.RemainingSessions : 0,
        TotalSessions = pp.Package?.SessionCount ?? pp.TotalSessions,
        Status = (int)pp.Status,
        Notes = pp.Notes
    };
}
