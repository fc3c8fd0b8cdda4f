/*
 * Manages patients' purchased session packages: buying one from a billing package, deducting
 * sessions, cancelling, and reading them back. Each public method loads entities through the
 * repositories, applies status and session rules, saves changes with AddAsync or UpdateAsync, and
 * reports the outcome as an OperationResult. Not-found and rule failures come back as Failure
 * results instead of exceptions. Every returned DTO is built by MapToDto.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class PatientPackageService : IPatientPackageService
{
    private readonly IPatientPackageRepository _repository;
    /// <summary>
    /// Only read, to look up the billing package in PurchasePackageAsync.
    /// </summary>
    private readonly IBillingPackageRepository _packageRepository;

    public PatientPackageService(IPatientPackageRepository repository, IBillingPackageRepository packageRepository)
    {
        _repository = repository;
        _packageRepository = packageRepository;
    }

    public async Task<OperationResult<IEnumerable<PatientPackageDto>>> GetActivePackagesByPatientAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        var entities = await _repository.GetActivePackagesByPatientAsync(patientId, cancellationToken);
        // An empty repository result still gives Success with an empty sequence; Select is lazy,
        // so MapToDto runs only when the caller enumerates the result.
        return OperationResult<IEnumerable<PatientPackageDto>>.Success(entities.Select(MapToDto));
    }

    public async Task<OperationResult<PatientPackageDto>> GetPackageByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var entity = await _repository.GetPackageWithDetailsAsync(id, cancellationToken);
        if (entity == null)
            return OperationResult<PatientPackageDto>.Failure("Patient package not found");
            
        return OperationResult<PatientPackageDto>.Success(MapToDto(entity));
    }

    public async Task<OperationResult<PatientPackageDto>> PurchasePackageAsync(PatientPackageCreateDto dto, CancellationToken cancellationToken = default)
    {
        var billingPackage = await _packageRepository.GetByIdAsync(dto.PackageId, cancellationToken);
        if (billingPackage == null)
            return OperationResult<PatientPackageDto>.Failure("Billing package not found");
            
        if (!billingPackage.IsActive)
            return OperationResult<PatientPackageDto>.Failure("Package is no longer active");

        // Expiry counts from now in local time; for example, ValidityDays 30 gives an expiry 30
        // days later, and no ValidityDays gives a null expiry that the deduction check never
        // trips. RemainingSessions starts at the billing package's SessionCount.
        var newPatientPackage = new PatientPackage
        {
            PatientId = dto.PatientId,
            PackageId = dto.PackageId,
            PurchaseDate = DateTime.Now,
            ExpiryDate = billingPackage.ValidityDays.HasValue ? DateTime.Now.AddDays(billingPackage.ValidityDays.Value) : null,
            RemainingSessions = billingPackage.SessionCount,
            Status = PackageStatus.Active,
            Notes = dto.Notes
        };

        await _repository.AddAsync(newPatientPackage, cancellationToken);
        // Reloads the saved record with its details so the DTO can carry patient and package
        // names; if the reload returns null, the in-memory entity is mapped instead, and those
        // names may be null.
        var completeEntity = await _repository.GetPackageWithDetailsAsync(newPatientPackage.Id, cancellationToken) ?? newPatientPackage;
        return OperationResult<PatientPackageDto>.Success(MapToDto(completeEntity));
    }

    public async Task<OperationResult<PatientPackageDto>> DeductSessionAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var package = await _repository.GetPackageWithDetailsAsync(id, cancellationToken);
        if (package == null)
            return OperationResult<PatientPackageDto>.Failure("Patient package not found");

        if (package.Status != PackageStatus.Active)
            return OperationResult<PatientPackageDto>.Failure("Package is not active");

        // The checks run in a fixed order: status, then remaining sessions, then expiry. An Active
        // package past its expiry is switched to Expired and saved before the failure is returned,
        // so that status change persists even though no session is used.
        if (package.RemainingSessions <= 0)
            return OperationResult<PatientPackageDto>.Failure("No remaining sessions");

        if (package.ExpiryDate.HasValue && package.ExpiryDate.Value < DateTime.Now)
        {
            package.Status = PackageStatus.Expired;
            await _repository.UpdateAsync(package, cancellationToken);
            return OperationResult<PatientPackageDto>.Failure("Package has expired");
        }

        package.RemainingSessions--;
        // Using the last session, for example going from 1 to 0, marks the package Completed, so
        // any later deduction fails the Active check.
        if (package.RemainingSessions == 0)
        {
            package.Status = PackageStatus.Completed;
        }

        await _repository.UpdateAsync(package, cancellationToken);
        return OperationResult<PatientPackageDto>.Success(MapToDto(package));
    }

    public async Task<OperationResult> CancelPackageAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Loads without details and does not check the current status, so a Completed or Expired
        // package is also set to Cancelled.
        var entity = await _repository.GetByIdAsync(id, cancellationToken);
        if (entity == null)
            return OperationResult.Failure("Patient package not found");

        entity.Status = PackageStatus.Cancelled;
        await _repository.UpdateAsync(entity, cancellationToken);
        return OperationResult.Success();
    }

    /// <summary>
    /// Status is sent both as its integer value and as its enum name. TotalSessions falls back to 0
    /// when the Package navigation is not loaded.
    /// </summary>
    private static PatientPackageDto MapToDto(PatientPackage entity)
    {
        return new PatientPackageDto
        {
            Id = entity.Id,
            PatientId = entity.PatientId,
            PatientName = entity.Patient?.Name,
            PackageId = entity.PackageId,
            PackageName = entity.Package?.Name,
            PurchaseDate = entity.PurchaseDate,
            ExpiryDate = entity.ExpiryDate,
            RemainingSessions = entity.RemainingSessions,
            TotalSessions = entity.Package?.SessionCount ?? 0,
            Status = (int)entity.Status,
            StatusName = entity.Status.ToString(),
            Notes = entity.Notes
        };
    }
}
