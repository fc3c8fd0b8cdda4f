/*
 * Turns vaccination records and the vaccine catalogue into operation results. It checks new or
 * edited doses against the patient, the vaccine's dose count, dose order and minimum spacing, and
 * works out which doses are now due or overdue. Record writes go through ValidateDoseAsync and
 * then Apply before the repository saves them. Saved records are reloaded with their details so
 * the returned DTO carries names. Each public method catches any exception and returns it as a
 * failure result carrying the exception message.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Implementation of IVaccinationService.
/// </summary>
public class VaccinationService : IVaccinationService
{
    /// <summary>
    /// Three repositories are injected and used for all data access: vaccines with their schedules,
    /// vaccination records, and patients.
    /// </summary>
    private readonly IVaccineRepository _vaccineRepository;
    private readonly IVaccinationRecordRepository _recordRepository;
    private readonly IPatientRepository _patientRepository;

    public VaccinationService(IVaccineRepository vaccineRepository, IVaccinationRecordRepository recordRepository, IPatientRepository patientRepository)
    {
        _vaccineRepository = vaccineRepository;
        _recordRepository = recordRepository;
        _patientRepository = patientRepository;
    }

    /// <summary>
    /// Returns only the vaccines the repository treats as active, while GetAllVaccinesAsync also
    /// includes deactivated ones.
    /// </summary>
    public async Task<OperationResult<IEnumerable<VaccineDto>>> GetActiveVaccinesAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var vaccines = await _vaccineRepository.GetActiveVaccinesAsync(cancellationToken);
            return OperationResult<IEnumerable<VaccineDto>>.Success(vaccines.Select(MapVaccineToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<VaccineDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<VaccinationRecordDto>>> GetPatientRecordsAsync(
        Guid patientId,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var records = await _recordRepository.GetRecordsByPatientAsync(patientId, cancellationToken);
            return OperationResult<IEnumerable<VaccinationRecordDto>>.Success(
                records.Select(MapRecordToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<VaccinationRecordDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Works out, for each vaccine, the single next dose the patient may receive today. Results
    /// list overdue doses first, then doses by ascending recommended age.
    /// </summary>
    public async Task<OperationResult<IEnumerable<VaccinationDueDto>>> GetDueVaccinationsAsync(
        Guid patientId,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // An unknown patient is reported as a failure rather than as an empty list.
            var patient = await _patientRepository.GetByIdAsync(patientId, cancellationToken);
            if (patient is null)
                return OperationResult<IEnumerable<VaccinationDueDto>>.Failure("Patient not found.");

            var vaccines = await _vaccineRepository.GetAllWithSchedulesAsync(cancellationToken);
            var records = (await _recordRepository.GetRecordsByPatientAsync(patientId, cancellationToken)).ToList();
            // Age is taken in whole completed months as of today, so every age check below uses
            // whole months.
            var patientAgeMonths = CalculateAgeInMonths(patient.BirthDate, DateTime.Today);
            var dues = new List<VaccinationDueDto>();

            foreach (var vaccine in vaccines)
            {
                var vaccineRecords = records
                    .Where(r => r.VaccineId == vaccine.Id)
                    .OrderBy(r => r.DoseNumber)
                    .ThenBy(r => r.AdministeredDate)
                    .ToList();
                // The next dose is one past the highest dose number recorded, not one past the
                // number of records. With doses 1 and 2 recorded it is 3; with none recorded it is
                // 1.
                var nextDoseNumber = vaccineRecords.Select(r => r.DoseNumber).DefaultIfEmpty(0).Max() + 1;

                // A finished series gives no entry: with DoseCount 2 and doses 1 and 2 recorded,
                // the next dose is 3 and the vaccine is skipped.
                if (nextDoseNumber > vaccine.DoseCount)
                    continue;

                var schedule = vaccine.Schedules
                    .OrderBy(s => s.DoseNumber)
                    .FirstOrDefault(s => s.DoseNumber == nextDoseNumber);
                // A schedule entry for this exact dose number sets the age threshold. Without one,
                // the vaccine's general minimum age is used instead.
                var minimumAgeMonths = schedule?.RecommendedAgeMonths ?? vaccine.MinAgeMonths;
                var lastDose = vaccineRecords.LastOrDefault();
                // Spacing is measured from the highest-numbered recorded dose up to today. It is
                // treated as met when there is no earlier dose or the vaccine sets no interval.
                var intervalRequirementSatisfied = lastDose is null ||
                    vaccine.IntervalDays is null ||
                    (DateTime.Today.Date - lastDose.AdministeredDate.Date).TotalDays >= vaccine.IntervalDays.Value;

                if (patientAgeMonths < minimumAgeMonths || !intervalRequirementSatisfied)
                    continue;

                // IsOverdue needs the age to be strictly past the threshold. With a threshold of 2
                // months, a 2-month-old is due but not overdue, while a 3-month-old is overdue.
                dues.Add(new VaccinationDueDto
                {
                    VaccineId = vaccine.Id,
                    VaccineName = vaccine.Name,
                    VaccineCode = vaccine.Code,
                    DoseNumber = nextDoseNumber,
                    RecommendedAgeMonths = minimumAgeMonths,
                    CatchUpAgeMonths = schedule?.CatchUpAgeMonths,
                    IsOverdue = patientAgeMonths > minimumAgeMonths,
                    LastAdministeredDate = lastDose?.AdministeredDate
                });
            }

            // Sorting descending on a bool puts true, meaning overdue, ahead of false.
            return OperationResult<IEnumerable<VaccinationDueDto>>.Success(dues
                .OrderByDescending(v => v.IsOverdue)
                .ThenBy(v => v.RecommendedAgeMonths));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<VaccinationDueDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<VaccinationRecordDto>> CreateRecordAsync(
        VaccinationRecordCreateDto dto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // On every error path ValidateDoseAsync returns a null vaccine, and on success it
            // returns the vaccine. That is why the null-forgiving vaccine! below holds once error
            // is null.
            var (vaccine, error) = await ValidateDoseAsync(dto, null, cancellationToken);
            if (error is not null) return OperationResult<VaccinationRecordDto>.Failure(error);

            var entity = new VaccinationRecord
            {
                PatientId = dto.PatientId,
                VaccineId = dto.VaccineId
            };
            Apply(dto, entity, vaccine!);
            await _recordRepository.AddAsync(entity, cancellationToken);
            // The record is reloaded so the patient, vaccine and employee names can be filled in.
            // If the reload finds nothing, the unloaded entity is mapped and its vaccine name and
            // code come out empty.
            var loaded = await _recordRepository.GetRecordWithDetailsAsync(entity.Id, cancellationToken) ?? entity;
            return OperationResult<VaccinationRecordDto>.Success(MapRecordToDto(loaded));
        }
        catch (Exception ex)
        {
            return OperationResult<VaccinationRecordDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<VaccinationRecordDto>> UpdateRecordAsync(
        Guid id,
        VaccinationRecordCreateDto dto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _recordRepository.GetByIdAsync(id, cancellationToken);
            if (entity is null)
            {
                var notFound = new OperationResult<VaccinationRecordDto>();
                notFound.AddNotFoundError("VaccinationRecord");
                return notFound;
            }

            // Patient and vaccine are pinned to the stored record, overwriting the caller's DTO.
            // An edit can therefore change dose details but never move a record to another patient
            // or vaccine.
            dto.PatientId = entity.PatientId;
            dto.VaccineId = entity.VaccineId;
            // Passing the record's id marks this as an edit. ValidateDoseAsync then allows an
            // inactive vaccine and leaves this record out of its earlier-dose list.
            var (vaccine, error) = await ValidateDoseAsync(dto, id, cancellationToken);
            if (error is not null) return OperationResult<VaccinationRecordDto>.Failure(error);

            Apply(dto, entity, vaccine!);
            entity.ModifiedAt = DateTime.UtcNow;
            await _recordRepository.UpdateAsync(entity, cancellationToken);
            var loaded = await _recordRepository.GetRecordWithDetailsAsync(id, cancellationToken) ?? entity;
            return OperationResult<VaccinationRecordDto>.Success(MapRecordToDto(loaded));
        }
        catch (Exception ex)
        {
            return OperationResult<VaccinationRecordDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Returns either the vaccine or an error message, never both. Checks run in order: patient
    /// exists, vaccine exists, dose number in range, dose not already recorded, previous dose
    /// present, and interval respected.
    /// </summary>
    private async Task<(Vaccine? Vaccine, string? Error)> ValidateDoseAsync(VaccinationRecordCreateDto dto, Guid? recordId, CancellationToken cancellationToken)
    {
        if (await _patientRepository.GetByIdAsync(dto.PatientId, cancellationToken) is null)
            return (null, "Patient not found.");

        var vaccine = await _vaccineRepository.GetWithSchedulesAsync(dto.VaccineId, cancellationToken);
        // An inactive vaccine is rejected only when creating a record, so existing records of a
        // deactivated vaccine can still be edited.
        if (vaccine is null || (!vaccine.IsActive && !recordId.HasValue))
            return (null, "Vaccine not found.");

        if (dto.DoseNumber < 1 || dto.DoseNumber > vaccine.DoseCount)
            return (null, "Dose number is out of range for the selected vaccine.");

        // The record's own id, or null on create, is passed through along with the patient,
        // vaccine and dose number.
        if (await _recordRepository.DoseExistsAsync(dto.PatientId, dto.VaccineId, dto.DoseNumber, recordId, cancellationToken))
            return (null, "This vaccine dose has already been recorded for the patient.");

        // Only doses of the same vaccine with a lower number than the one being saved are kept.
        // The record being edited is left out.
        var patientRecords = (await _recordRepository.GetRecordsByPatientAsync(dto.PatientId, cancellationToken))
            .Where(r => r.VaccineId == dto.VaccineId && r.Id != recordId && r.DoseNumber < dto.DoseNumber)
            .OrderBy(r => r.DoseNumber)
            .ToList();

        // Dose N needs dose N-1 specifically: recording dose 3 when only dose 1 exists fails, even
        // though a lower dose is present.
        if (dto.DoseNumber > 1 && patientRecords.All(r => r.DoseNumber != dto.DoseNumber - 1))
            return (null, "The previous dose must be recorded before adding this one.");

        // The list is ordered by dose number, so this is the highest earlier dose and the one the
        // spacing is measured from.
        var latestPreviousDose = patientRecords.LastOrDefault();
        if (latestPreviousDose is not null && vaccine.IntervalDays.HasValue)
        {
            // Whole calendar days are compared with the time of day dropped. With IntervalDays 28,
            // a dose 27 days after the previous one is refused and one 28 days after is accepted.
            var daysSinceLastDose = (dto.AdministeredDate.Date - latestPreviousDose.AdministeredDate.Date).TotalDays;
            if (daysSinceLastDose < vaccine.IntervalDays.Value)
                return (null, $"At least {vaccine.IntervalDays.Value} days are required between doses.");
        }

        return (vaccine, null);
    }

    /// <summary>
    /// Copies the editable fields onto the entity for both create and update. Blank text fields are
    /// stored as null.
    /// </summary>
    private static void Apply(VaccinationRecordCreateDto dto, VaccinationRecord entity, Vaccine vaccine)
    {
        entity.DoseNumber = dto.DoseNumber;
        entity.AdministeredDate = dto.AdministeredDate;
        entity.BatchNumber = Trim(dto.BatchNumber);
        entity.Site = Trim(dto.Site);
        entity.Route = Trim(dto.Route);
        entity.AdministeredBy = Trim(dto.AdministeredBy);
        entity.AdministeredByEmployeeId = dto.AdministeredByEmployeeId;
        entity.AdverseReaction = Trim(dto.AdverseReaction);
        entity.Notes = Trim(dto.Notes);
        // A next-dose date from the caller wins. Otherwise, with dose 1 of 3 and a 28-day
        // interval, it becomes the administration date plus 28 days. For the final dose, or when
        // the vaccine has no interval, it stays null.
        entity.NextDoseDate = dto.NextDoseDate ?? (dto.DoseNumber < vaccine.DoseCount && vaccine.IntervalDays is int intervalDays
            ? dto.AdministeredDate.Date.AddDays(intervalDays)
            : null);
    }

    /// <summary>
    /// Null, empty and whitespace-only input all become null, and any other text has its
    /// surrounding whitespace removed.
    /// </summary>
    private static string? Trim(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    public async Task<OperationResult> DeleteRecordAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // A missing id gives a not-found result rather than a generic failure.
            if (!await _recordRepository.ExistsAsync(id, cancellationToken))
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("VaccinationRecord");
                return notFound;
            }

            await _recordRepository.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<VaccinationRecordDto>>> GetOverdueRecordsAsync(
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Captured once so the whole query compares against a single date.
            var today = DateTime.Today;
            var doses = _recordRepository.Query();
            // A record counts as overdue when its next-dose date is strictly before today. The
            // inner Any drops any record for which the same patient has a higher-numbered dose of
            // the same vaccine, so only the latest dose in each series can appear. The Includes
            // load the patient and vaccine so their names reach the DTOs.
            var overdue = await doses
                .Include(r => r.Patient)
                .Include(r => r.Vaccine)
                .Where(r => r.NextDoseDate != null
                         && r.NextDoseDate < (DateTime?)today
                         && !doses.Any(later =>
                             later.PatientId == r.PatientId
                             && later.VaccineId == r.VaccineId
                             && later.DoseNumber > r.DoseNumber))
                .OrderBy(r => r.NextDoseDate)
                .ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<VaccinationRecordDto>>.Success(
                overdue.Select(MapRecordToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<VaccinationRecordDto>>.Failure(ex.Message);
        }
    }
    public async Task<OperationResult<IEnumerable<VaccineDto>>> GetAllVaccinesAsync(
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Inactive vaccines are included here, sorted by name.
            var vaccines = await _vaccineRepository.Query().OrderBy(v => v.Name)
                .ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<VaccineDto>>.Success(vaccines.Select(MapVaccineToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<VaccineDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<VaccineDto>> CreateVaccineAsync(VaccineDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(dto.Name)) return OperationResult<VaccineDto>.Failure("Enter the vaccine name.");
            // New vaccines always start active, and the DTO's IsActive is ignored on create.
            var vaccine = new Vaccine { IsActive = true };
            ApplyVaccine(dto, vaccine);
            return OperationResult<VaccineDto>.Success(MapVaccineToDto(await _vaccineRepository.AddAsync(vaccine, cancellationToken)));
        }
        catch (Exception ex) { return OperationResult<VaccineDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<VaccineDto>> UpdateVaccineAsync(VaccineDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // A missing vaccine is reported before the name is validated.
            var vaccine = await _vaccineRepository.GetByIdAsync(dto.Id, cancellationToken);
            if (vaccine is null)
            {
                var notFound = new OperationResult<VaccineDto>();
                notFound.AddNotFoundError("Vaccine");
                return notFound;
            }
            if (string.IsNullOrWhiteSpace(dto.Name)) return OperationResult<VaccineDto>.Failure("Enter the vaccine name.");
            ApplyVaccine(dto, vaccine);
            // Unlike create, an update takes the active flag from the caller, so it can deactivate
            // or reactivate a vaccine.
            vaccine.IsActive = dto.IsActive;
            vaccine.ModifiedAt = DateTime.UtcNow;
            await _vaccineRepository.UpdateAsync(vaccine, cancellationToken);
            return OperationResult<VaccineDto>.Success(MapVaccineToDto(vaccine));
        }
        catch (Exception ex) { return OperationResult<VaccineDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteVaccineAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var vaccine = await _vaccineRepository.GetByIdAsync(id, cancellationToken);
            if (vaccine is null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("Vaccine");
                return notFound;
            }
            // Nothing is removed. The vaccine is only deactivated, so existing records keep their
            // vaccine, and ValidateDoseAsync then refuses new records for it.
            vaccine.IsActive = false;
            vaccine.ModifiedAt = DateTime.UtcNow;
            await _vaccineRepository.UpdateAsync(vaccine, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }
    /// <summary>
    /// Shared by create and update. The name is trimmed but not blank-checked here, because both
    /// callers reject blank names first.
    /// </summary>
    private static void ApplyVaccine(VaccineDto dto, Vaccine vaccine)
    {
        vaccine.Name = dto.Name.Trim();
        vaccine.Code = Trim(dto.Code);
        vaccine.Manufacturer = Trim(dto.Manufacturer);
        // A dose count below 1, including zero or a negative number, is raised to 1.
        vaccine.StandardDoses = Math.Max(dto.StandardDoses, 1);
        vaccine.DaysBetweenDoses = dto.DaysBetweenDoses;
        vaccine.MinAgeMonths = dto.MinAgeMonths;
        vaccine.MaxAgeMonths = dto.MaxAgeMonths;
        vaccine.TargetDisease = Trim(dto.TargetDisease);
        vaccine.Description = Trim(dto.Description);
    }

    private static VaccineDto MapVaccineToDto(Vaccine vaccine) => new()
    {
        Id = vaccine.Id,
        Name = vaccine.Name,
        Code = vaccine.Code,
        Manufacturer = vaccine.Manufacturer,
        Description = vaccine.Description,
        DoseCount = vaccine.DoseCount,
        MinAgeMonths = vaccine.MinAgeMonths,
        MaxAgeMonths = vaccine.MaxAgeMonths,
        IntervalDays = vaccine.IntervalDays,
        TargetDisease = vaccine.TargetDisease,
        IsActive = vaccine.IsActive
    };

    /// <summary>
    /// The administering name prefers the linked employee's name and falls back to the free-text
    /// AdministeredBy. Missing vaccine details map to empty strings, while a missing patient leaves
    /// PatientName null.
    /// </summary>
    private static VaccinationRecordDto MapRecordToDto(VaccinationRecord record)
    {
        return new VaccinationRecordDto
        {
            Id = record.Id,
            PatientId = record.PatientId,
            PatientName = record.Patient?.Name,
            VaccineId = record.VaccineId,
            VaccineName = record.Vaccine?.Name ?? string.Empty,
            VaccineCode = record.Vaccine?.Code ?? string.Empty,
            DoseNumber = record.DoseNumber,
            AdministeredDate = record.AdministeredDate,
            BatchNumber = record.BatchNumber,
            Site = record.Site,
            AdministeredBy = record.AdministeredBy,
            AdministeredByEmployeeId = record.AdministeredByEmployeeId,
            AdministeredByName = record.AdministeredByEmployee?.Name ?? record.AdministeredBy,
            Route = record.Route,
            NextDoseDate = record.NextDoseDate,
            AdverseReaction = record.AdverseReaction,
            Notes = record.Notes
        };
    }

    /// <summary>
    /// Counts completed months between the two dates. Born on the 15th of month 3 and checked on
    /// the 10th of month 5 of the same year: 5 - 3 = 2, then minus 1 because the 15th has not yet
    /// come round, giving 1.
    /// </summary>
    private static int CalculateAgeInMonths(DateTime birthDate, DateTime referenceDate)
    {
        var months = (referenceDate.Year - birthDate.Year) * 12 + referenceDate.Month - birthDate.Month;
        if (birthDate.Day > referenceDate.Day) months--;
        // A birth date after the reference date would give a negative count, so the result is held
        // at 0.
        return Math.Max(months, 0);
    }
}
