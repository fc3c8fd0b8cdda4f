/*
 * Serves the medication catalogue as OperationResult-wrapped DTOs, reading and writing through
 * IMedicationRepository. MedicationService runs each query or save inside a try block, so a thrown
 * exception reaches the caller as a Failure carrying only its message instead of propagating.
 * Deletion is soft and only clears IsActive, which the listing queries filter on, while lookup by
 * id still finds the row. OfflineMedicationReferenceService wraps a MedicationService built on the
 * same repository, forwards the three reads and answers the three writes with a fixed read-only
 * failure.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class MedicationService : IMedicationService
{
    private readonly IMedicationRepository _medicationRepository;

    public MedicationService(IMedicationRepository medicationRepository)
    {
        _medicationRepository = medicationRepository;
    }

    /// <summary>
    /// Lists active medications sorted by Name, with no row cap. Include loads MedicationType so
    /// that MapToDto can fill MedicationTypeName.
    /// </summary>
    public async Task<OperationResult<IEnumerable<MedicationDto>>> GetAllMedicationsAsync(
        CancellationToken cancellationToken = default)
    {
        try
        {
            var medications = await _medicationRepository
                .Query()
                .Include(m => m.MedicationType)
                .Where(m => m.IsActive)
                .OrderBy(m => m.Name)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<MedicationDto>>.Success(medications.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<MedicationDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<MedicationDto>>> SearchMedicationsAsync(
        string searchTerm,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // A null, empty or whitespace-only term such as "  " skips the repository search and
            // runs the GetAllMedicationsAsync query, capped at 500 rows.
            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                return OperationResult<IEnumerable<MedicationDto>>.Success(
                    (await _medicationRepository.Query()
                     .Include(m => m.MedicationType)
                     .Where(m => m.IsActive)
                     .OrderBy(m => m.Name)
                     .Take(500)
                     .ToListAsync(cancellationToken))
                     .Select(MapToDto));
            }

            // Any other term goes to the repository untrimmed, and that query decides what matches
            // and whether inactive rows appear.
            var medications = await _medicationRepository.SearchMedicationsAsync(searchTerm, cancellationToken);
            return OperationResult<IEnumerable<MedicationDto>>.Success(medications.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<MedicationDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<MedicationDto>> GetMedicationByIdAsync(
        Guid id,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // There is no IsActive filter here, so a soft-deleted medication is still found and
            // comes back with IsActive false.
            var medication = await _medicationRepository
                .Query()
                .Include(m => m.MedicationType)
                .FirstOrDefaultAsync(m => m.Id == id, cancellationToken);

            if (medication is null)
            {
                var result = new OperationResult<MedicationDto>();
                result.AddNotFoundError("Medication");
                return result;
            }

            return OperationResult<MedicationDto>.Success(MapToDto(medication));
        }
        catch (Exception ex)
        {
            return OperationResult<MedicationDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<MedicationDto>> CreateMedicationAsync(
        MedicationCreateUpdateDto dto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // A null Name throws on Trim, and the catch returns that exception's message as a
            // Failure. A whitespace-only optional value such as "  " is stored as an empty string,
            // not as null.
            var medication = new Medication
            {
                Name = dto.Name.Trim(),
                GenericName = dto.GenericName?.Trim(),
                MedicationTypeId = dto.MedicationTypeId,
                DosageForm = dto.DosageForm?.Trim(),
                Strength = dto.Strength?.Trim(),
                Manufacturer = dto.Manufacturer?.Trim(),
                Notes = dto.Notes?.Trim(),
                IsActive = dto.IsActive
            };

            // The new entity sets only MedicationTypeId, so MedicationTypeName is filled only if
            // the entity returned by AddAsync carries the MedicationType navigation.
            var created = await _medicationRepository.AddAsync(medication, cancellationToken);
            return OperationResult<MedicationDto>.Success(MapToDto(created));
        }
        catch (Exception ex)
        {
            return OperationResult<MedicationDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<MedicationDto>> UpdateMedicationAsync(
        MedicationCreateUpdateDto dto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            if (!dto.Id.HasValue)
            {
                return OperationResult<MedicationDto>.Failure("Medication ID is required for update.");
            }

            var medication = await _medicationRepository.GetByIdAsync(dto.Id.Value, cancellationToken);
            if (medication is null)
            {
                var nf = new OperationResult<MedicationDto>();
                nf.AddNotFoundError("Medication");
                return nf;
            }

            // Every field is overwritten, including IsActive. An update with IsActive true
            // therefore reactivates a soft-deleted medication, and a null optional value clears
            // the stored one.
            medication.Name = dto.Name.Trim();
            medication.GenericName = dto.GenericName?.Trim();
            medication.MedicationTypeId = dto.MedicationTypeId;
            medication.DosageForm = dto.DosageForm?.Trim();
            medication.Strength = dto.Strength?.Trim();
            medication.Manufacturer = dto.Manufacturer?.Trim();
            medication.Notes = dto.Notes?.Trim();
            medication.IsActive = dto.IsActive;

            await _medicationRepository.UpdateAsync(medication, cancellationToken);
            // Changing MedicationTypeId does not reload MedicationType, so MedicationTypeName
            // reflects whatever navigation the loaded entity already carries.
            return OperationResult<MedicationDto>.Success(MapToDto(medication));
        }
        catch (Exception ex)
        {
            return OperationResult<MedicationDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteMedicationAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var medication = await _medicationRepository.GetByIdAsync(id, cancellationToken);
            if (medication is null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("Medication");
                return notFound;
            }

            // The row stays in place with IsActive false, so GetAllMedicationsAsync and the
            // blank-term search drop it while GetMedicationByIdAsync still returns it.
            medication.IsActive = false;
            await _medicationRepository.UpdateAsync(medication, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// IsShared is true exactly when TenantId has no value, so a medication with a null TenantId
    /// maps to IsShared true.
    /// </summary>
    private static MedicationDto MapToDto(Medication medication) => new()
    {
        Id = medication.Id,
        Name = medication.Name,
        GenericName = medication.GenericName,
        MedicationTypeId = medication.MedicationTypeId,
        MedicationTypeName = medication.MedicationType?.Name,
        DosageForm = medication.DosageForm,
        Strength = medication.Strength,
        Manufacturer = medication.Manufacturer,
        Notes = medication.Notes,
        IsActive = medication.IsActive,
        IsShared = !medication.TenantId.HasValue
    };
}

public sealed class OfflineMedicationReferenceService : IMedicationService
{
    private const string ReadOnlyError =
        "Medication reference data is server-authoritative and can only be edited online.";

    /// <summary>
    /// This is built in the constructor from the repository passed to this class, so reads behave
    /// exactly like MedicationService, including its exception handling.
    /// </summary>
    private readonly MedicationService _reader;

    public OfflineMedicationReferenceService(IMedicationRepository repository)
    {
        _reader = new MedicationService(repository);
    }

    public Task<OperationResult<IEnumerable<MedicationDto>>> GetAllMedicationsAsync(CancellationToken cancellationToken = default)
        => _reader.GetAllMedicationsAsync(cancellationToken);

    public Task<OperationResult<IEnumerable<MedicationDto>>> SearchMedicationsAsync(string searchTerm, CancellationToken cancellationToken = default)
        => _reader.SearchMedicationsAsync(searchTerm, cancellationToken);

    public Task<OperationResult<MedicationDto>> GetMedicationByIdAsync(Guid id, CancellationToken cancellationToken = default)
        => _reader.GetMedicationByIdAsync(id, cancellationToken);

    /// <summary>
    /// Each write returns an already completed failed task without calling the repository. The DTO
    /// and the cancellation token are ignored.
    /// </summary>
    public Task<OperationResult<MedicationDto>> CreateMedicationAsync(MedicationCreateUpdateDto dto, CancellationToken cancellationToken = default)
        => Task.FromResult(OperationResult<MedicationDto>.Failure(ReadOnlyError));

    public Task<OperationResult<MedicationDto>> UpdateMedicationAsync(MedicationCreateUpdateDto dto, CancellationToken cancellationToken = default)
        => Task.FromResult(OperationResult<MedicationDto>.Failure(ReadOnlyError));

    public Task<OperationResult> DeleteMedicationAsync(Guid id, CancellationToken cancellationToken = default)
        => Task.FromResult(OperationResult.Failure(ReadOnlyError));
}
