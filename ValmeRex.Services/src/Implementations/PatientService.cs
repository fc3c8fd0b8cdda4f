/*
 * Turns patient repository operations into OperationResult values, keeps each patient's chronic
 * condition rows in step with a list of chronic ids, and hands out patient codes through the
 * counter named "PatientCode". Create replaces a code that is already taken with the next free
 * one, rejects a duplicate name, adds the patient and its condition rows, then records the code as
 * the counter's current value. Update rejects code or name clashes with other patients, saves the
 * scalar fields, then deletes condition rows for ids no longer listed and adds rows for new ids.
 * Responses are rebuilt from a reload that includes the conditions.
 */
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class PatientService : IPatientService
{
    private readonly IPatientRepository _patientRepository;
    /// <summary>
    /// A counter store keyed by name; only the key "PatientCode" is used here, both to peek and to
    /// set.
    /// </summary>
    private readonly IEnumerationFactoryRepository _enumerationFactory;
    /// <summary>
    /// Condition rows are added and deleted directly through this repository, not through the
    /// patient entity.
    /// </summary>
    private readonly IRepository<Data.Models.PatientCondition> _conditionRepository;
    /// <summary>
    /// Only read, to fetch chronic entries for new condition rows.
    /// </summary>
    private readonly IRepository<Data.Models.Chronic> _chronicRepository;

    public PatientService(
        IPatientRepository patientRepository,
        IEnumerationFactoryRepository enumerationFactory,
        IRepository<Data.Models.PatientCondition> conditionRepository,
        IRepository<Data.Models.Chronic> chronicRepository)
    {
        _patientRepository = patientRepository;
        _enumerationFactory = enumerationFactory;
        _conditionRepository = conditionRepository;
        _chronicRepository = chronicRepository;
    }

    public async Task<OperationResult<IEnumerable<PatientDto>>> GetAllPatientsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Loads the patients with their chronics so MapToDto can list them.
            var patients = await _patientRepository.GetAllPatientsWithChronicsAsync(cancellationToken);
            return OperationResult<IEnumerable<PatientDto>>.Success(patients.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<PatientDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<PatientDto>> GetPatientByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var patient = await _patientRepository.GetPatientWithChronicsAsync(id, cancellationToken);
            if (patient == null)
            {
                var notFound = new OperationResult<PatientDto>();
                notFound.AddNotFoundError("Patient");
                return notFound;
            }

            return OperationResult<PatientDto>.Success(MapToDto(patient));
        }
        catch (Exception ex)
        {
            return OperationResult<PatientDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<PatientDto>>> SearchPatientsAsync(string searchTerm, CancellationToken cancellationToken = default)
    {
        try
        {
            // A null, empty or whitespace term returns the full list instead of searching.
            if (string.IsNullOrWhiteSpace(searchTerm))
                return await GetAllPatientsAsync(cancellationToken);

            var patients = await _patientRepository.SearchPatientsAsync(searchTerm, cancellationToken);
            return OperationResult<IEnumerable<PatientDto>>.Success(patients.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<PatientDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<PatientDto>> CreatePatientAsync(PatientCreateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // On create, a code already in use is not an error: dto.Code is replaced by the next
            // free code, so the same value is saved and later set on the counter.
            if (await _patientRepository.PatientCodeExistsAsync(dto.Code, null, cancellationToken))
                dto.Code = await GetNextPatientCodeAsync(cancellationToken);

            // Check for duplicate Name
            if (await _patientRepository.PatientNameExistsAsync(dto.Name, null, cancellationToken))
            {
                // A duplicate name gives an AlreadyExists error on "Name", and no rows are
                // written.
                var duplicateName = new OperationResult<PatientDto>();
                duplicateName.AddAlreadyExistsError("Name");
                return duplicateName;
            }

            // dto.Name must be non-null, since Trim on null throws and the catch returns that as a
            // failure; the optional strings stay null through ?.; CreateDate comes from the UTC
            // clock.
            var patient = new Data.Models.Patient
            {
                Code = dto.Code,
                Name = dto.Name.Trim(),
                BirthDate = dto.BirthDate,
                Address = dto.Address?.Trim(),
                Phone01 = dto.Phone01?.Trim(),
                Phone02 = dto.Phone02?.Trim(),
                Phone03 = dto.Phone03?.Trim(),
                GenderId = dto.GenderId,
                BloodTypeId = dto.BloodTypeId,
                CreateDate = DateTime.UtcNow
            };

            // Condition rows are keyed by the id of the entity that AddAsync returns.
            var createdPatient = await _patientRepository.AddAsync(patient, cancellationToken);
            await AddChronicConditionsAsync(createdPatient.Id, dto.ChronicIds, cancellationToken);

            // The counter moves to the saved code only after the rows are written, so an exception
            // earlier leaves it unchanged.
            await _enumerationFactory.SetCurrentValueAsync("PatientCode", dto.Code, cancellationToken);

            // Reloads so the DTO shows the stored conditions.
            return OperationResult<PatientDto>.Success(MapToDto(await _patientRepository.GetPatientWithChronicsAsync(createdPatient.Id, cancellationToken)));
        }
        catch (Exception ex)
        {
            return OperationResult<PatientDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<PatientDto>> UpdatePatientAsync(PatientCreateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            if (dto.Id == null)
                return OperationResult<PatientDto>.Failure("Patient ID is required for update.");

            // Loads the patient with its conditions, because the diff below reads
            // patient.Conditions.
            var patient = await _patientRepository.GetPatientWithChronicsAsync(dto.Id.Value, cancellationToken);
            if (patient == null)
            {
                var notFound = new OperationResult<PatientDto>();
                notFound.AddNotFoundError("Patient");
                return notFound;
            }

            // Check for duplicate Code
            if (await _patientRepository.PatientCodeExistsAsync(dto.Code, dto.Id, cancellationToken))
            {
                // Unlike create, a clashing code is rejected here rather than replaced; dto.Id
                // excludes this patient from the check.
                var duplicateCode = new OperationResult<PatientDto>();
                duplicateCode.AddAlreadyExistsError("Code");
                return duplicateCode;
            }

            // Check for duplicate Name, only when the name changes
            if (!string.Equals(patient.Name, dto.Name.Trim(), StringComparison.OrdinalIgnoreCase)
                && await _patientRepository.PatientNameExistsAsync(dto.Name, dto.Id, cancellationToken))
            {
                // The comparison ignores case and uses the trimmed name, so changing only case or
                // surrounding spaces, such as "ann lee" to "Ann Lee", skips the lookup.
                var duplicateName = new OperationResult<PatientDto>();
                duplicateName.AddAlreadyExistsError("Name");
                return duplicateName;
            }

            patient.Code = dto.Code;
            patient.Name = dto.Name.Trim();
            patient.BirthDate = dto.BirthDate;
            patient.Address = dto.Address?.Trim();
            patient.Phone01 = dto.Phone01?.Trim();
            patient.Phone02 = dto.Phone02?.Trim();
            patient.Phone03 = dto.Phone03?.Trim();
            patient.GenderId = dto.GenderId;
            patient.BloodTypeId = dto.BloodTypeId;

            await _patientRepository.UpdateAsync(patient, cancellationToken);

            // Only conditions with a ChronicId take part; rows without one are never deleted here.
            var existingChronicConditions = patient.Conditions
                .Where(c => c.ChronicId.HasValue)
                .ToList();

            // Deletes each chronic condition whose id is no longer requested; with existing ids
            // {A, B} and requested ids {B, C}, A's row is deleted.
            foreach (var condition in existingChronicConditions.Where(c => !dto.ChronicIds.Contains(c.ChronicId!.Value)))
            {
                await _conditionRepository.DeleteAsync(condition.Id, cancellationToken);
            }

            // Holds the ids present before this update, so in the example above B is kept and only
            // C is added.
            var existingChronicIds = existingChronicConditions
                .Select(c => c.ChronicId!.Value)
                .ToHashSet();

            await AddChronicConditionsAsync(
                patient.Id,
                dto.ChronicIds.Where(id => !existingChronicIds.Contains(id)),
                cancellationToken);

            // The response comes from a new load, so the added conditions appear in it.
            return OperationResult<PatientDto>.Success(MapToDto(await _patientRepository.GetPatientWithChronicsAsync(dto.Id.Value, cancellationToken)));
        }
        catch (Exception ex)
        {
            return OperationResult<PatientDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeletePatientAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // The existence check gives a not-found result before DeleteAsync is called.
            var exists = await _patientRepository.ExistsAsync(id, cancellationToken);
            if (!exists)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("Patient");
                return notFound;
            }

            await _patientRepository.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Peeks the counter at offsets 1, 2, 3 and so on without advancing it, and returns the first
    /// value that no patient uses; if the values at offsets 1 and 2 are taken, it returns the one
    /// at offset 3. The loop has no upper bound, and exceptions reach the caller.
    /// </summary>
    public async Task<string> GetNextPatientCodeAsync(CancellationToken cancellationToken = default)
    {
        var offset = 1;
        while (true)
        {
            var nextCode = await _enumerationFactory.PeekNextValueAsync("PatientCode", offset, cancellationToken);
            if (!await _patientRepository.PatientCodeExistsAsync(nextCode, null, cancellationToken))
                return nextCode;

            offset++;
        }
    }

    /// <summary>
    /// GenderName and BloodTypeName are null unless those navigations were loaded; a chronic's Name
    /// falls back to ConditionName when its Chronic navigation is absent.
    /// </summary>
    private static PatientDto MapToDto(Data.Models.Patient patient)
    {
        return new PatientDto
        {
            Id = patient.Id,
            Code = patient.Code,
            Name = patient.Name,
            BirthDate = patient.BirthDate,
            Address = patient.Address,
            Phone01 = patient.Phone01,
            Phone02 = patient.Phone02,
            Phone03 = patient.Phone03,
            GenderId = patient.GenderId,
            GenderName = patient.Gender?.Name,
            BloodTypeId = patient.BloodTypeId,
            BloodTypeName = patient.BloodType?.Name,
            Age = patient.Age,
            CreateDate = patient.CreateDate,
            // A condition deleted in this context stays in the tracked collection, flagged deleted.
            Chronics = patient.Conditions
                .Where(c => c.ChronicId.HasValue && !c.IsDeleted)
                .Select(c => new ChronicDto
                {
                    Id = c.ChronicId!.Value,
                    Name = c.Chronic?.Name ?? c.ConditionName,
                    Description = c.Chronic?.Description
                })
                .ToList()
        };
    }

    /// <summary>
    /// Distinct drops repeated ids, and an empty list returns before any query; an id with no
    /// matching chronic row gets no condition. Each new row copies the chronic's name and is
    /// recorded as an active problem-list entry, dated now in UTC.
    /// </summary>
    private async Task AddChronicConditionsAsync(Guid patientId, IEnumerable<Guid> chronicIds, CancellationToken cancellationToken)
    {
        var ids = chronicIds.Distinct().ToList();
        if (ids.Count == 0)
            return;

        // A single query fetches all the requested chronics; EF Core translates the Contains over
        // the list into a set-membership filter.
        var chronics = await _chronicRepository.Query()
            .Where(c => ids.Contains(c.Id))
            .ToListAsync(cancellationToken);

        foreach (var chronic in chronics)
        {
            await _conditionRepository.AddAsync(new Data.Models.PatientCondition
            {
                PatientId = patientId,
                ChronicId = chronic.Id,
                ConditionName = chronic.Name,
                Category = Data.Models.PatientConditionCategory.ProblemList,
                ClinicalStatus = Data.Models.PatientConditionClinicalStatus.Active,
                RecordedDate = DateTime.UtcNow
            }, cancellationToken);
        }
    }
}
