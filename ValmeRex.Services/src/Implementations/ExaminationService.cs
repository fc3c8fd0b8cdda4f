/*
 * Implements the examination service on top of the examination repository and four child-row
 * repositories (diagnoses, ICD codes, prescriptions and investigations), plus an optional
 * specialty service. Reads load examination entities, project them through MapToDto, and then hand
 * the finished DTO list to the specialty service when one is present. Create and update first
 * stage specialty values, then write the examination row, then write its child rows, and finally
 * reload the examination with details to build the returned DTO. Every public method except
 * UpsertAsync catches all exceptions and returns them as a failed OperationResult carrying only
 * the message, so callers never see a thrown exception from these paths.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;


namespace ValmeRex.Services.Implementations
{
    /// <summary>
    /// Each method returns an OperationResult instead of throwing; not-found cases use
    /// AddNotFoundError on an empty result rather than Failure, so callers can tell them apart from
    /// other errors.
    /// </summary>
    public class ExaminationService : IExaminationService
    {
        private readonly IExaminationRepository _examinationRepository;
        private readonly IRepository<ExaminationDiagnosis> _diagnosisRepository;
        private readonly IRepository<ExaminationIcdCode> _examIcdCodeRepository;
        private readonly IRepository<Prescription> _prescriptionRepository;
        private readonly IRepository<VisitMedicalInvestigation> _investigationRepository;
        /// <summary>
        /// Optional collaborator: when null, reads skip loading specialty values, and writes reject
        /// any specialty input through StageSpecialtyValuesAsync instead of ignoring it.
        /// </summary>
        private readonly IExaminationSpecialtyService? _specialtyService;

        /// <summary>
        /// The specialty service parameter defaults to null, so the service can be built with only
        /// the five repositories.
        /// </summary>
        public ExaminationService(
            IExaminationRepository examinationRepository,
            IRepository<ExaminationDiagnosis> diagnosisRepository,
            IRepository<ExaminationIcdCode> examIcdCodeRepository,
            IRepository<Prescription> prescriptionRepository,
            IRepository<VisitMedicalInvestigation> investigationRepository,
            IExaminationSpecialtyService? specialtyService = null)
        {
            _examinationRepository = examinationRepository;
            _diagnosisRepository = diagnosisRepository;
            _examIcdCodeRepository = examIcdCodeRepository;
            _prescriptionRepository = prescriptionRepository;
            _investigationRepository = investigationRepository;
            _specialtyService = specialtyService;
        }

        /// <summary>
        /// Returns every examination the repository finds for one patient; an unknown patient id
        /// yields whatever the repository returns, typically an empty successful list rather than a
        /// not-found error.
        /// </summary>
        public async Task<OperationResult<IEnumerable<ExaminationDto>>> GetExaminationsByPatientAsync(
            Guid patientId,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var examinations = await _examinationRepository.GetExaminationsByPatientAsync(patientId, cancellationToken);
                // ToList materialises the projection once, so the DTO instances passed to
                // LoadValuesAsync are the same instances returned to the caller rather than fresh
                // ones created by re-enumerating Select.
                var dtos = examinations.Select(MapToDto).ToList();
                // Specialty values are attached after mapping because MapToDto only copies entity
                // columns and child collections.
                if (_specialtyService != null)
                    await _specialtyService.LoadValuesAsync(dtos, cancellationToken);
                return OperationResult<IEnumerable<ExaminationDto>>.Success(dtos);
            }
            catch (Exception ex)
            {
                // Only the exception message survives; the stack trace and exception type are not
                // kept in the result.
                return OperationResult<IEnumerable<ExaminationDto>>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// The start and end dates are passed to the repository unchanged, so whether the range is
        /// inclusive and how times of day are treated is decided there.
        /// </summary>
        public async Task<OperationResult<IEnumerable<ExaminationDto>>> GetExaminationsByDateRangeAsync(
            DateTime startDate,
            DateTime endDate,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var examinations = await _examinationRepository.GetExaminationsByDateRangeAsync(startDate, endDate, cancellationToken);
                var dtos = examinations.Select(MapToDto).ToList();
                if (_specialtyService != null)
                    await _specialtyService.LoadValuesAsync(dtos, cancellationToken);
                return OperationResult<IEnumerable<ExaminationDto>>.Success(dtos);
            }
            catch (Exception ex)
            {
                return OperationResult<IEnumerable<ExaminationDto>>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// The filter fields are passed positionally in the order from date, to date, patient,
        /// employee and search term; reordering the repository signature would need this call
        /// updated to match.
        /// </summary>
        public async Task<OperationResult<IEnumerable<ExaminationDto>>> GetAllVisitsAsync(
            ExaminationFilterDto filter,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var examinations = await _examinationRepository.GetVisitsAsync(
                    filter.FromDate, filter.ToDate, filter.PatientId, filter.EmployeeId, filter.SearchTerm,
                    cancellationToken);
                var dtos = examinations.Select(MapToDto).ToList();
                if (_specialtyService != null)
                    await _specialtyService.LoadValuesAsync(dtos, cancellationToken);
                return OperationResult<IEnumerable<ExaminationDto>>.Success(dtos);
            }
            catch (Exception ex)
            {
                return OperationResult<IEnumerable<ExaminationDto>>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Uses the with-details load so the diagnosis, ICD code, prescription and investigation
        /// collections are populated for MapToDto.
        /// </summary>
        public async Task<OperationResult<ExaminationDto>> GetExaminationByIdAsync(
            Guid id,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var examination = await _examinationRepository.GetExaminationWithDetailsAsync(id, cancellationToken);
                if (examination == null)
                {
                    // A missing examination is reported through a not-found error on a new result,
                    // not through Failure, so no exception message is involved.
                    var result = new OperationResult<ExaminationDto>();
                    result.AddNotFoundError("Examination");
                    return result;
                }
                var dto = MapToDto(examination);
                if (_specialtyService != null)
                    await _specialtyService.LoadValuesAsync(new[] { dto }, cancellationToken);
                return OperationResult<ExaminationDto>.Success(dto);
            }
            catch (Exception ex)
            {
                return OperationResult<ExaminationDto>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Builds a new examination from the DTO, stages specialty values, saves the row, then adds
        /// one child row per selected diagnosis, ICD code, valid prescription and non-empty
        /// investigation, each linked by the new examination's id.
        /// </summary>
        public async Task<OperationResult<ExaminationDto>> CreateExaminationAsync(
            ExaminationCreateUpdateDto dto,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // The id is generated here, before anything is saved, so StageSpecialtyValuesAsync
                // can be given the final id ahead of the AddAsync call.
                var examination = new Examination
                {
                    Id = Guid.NewGuid(),
                    Date = dto.Date,
                    BookingId = dto.BookingId,
                    EmployeeId = dto.EmployeeId,
                    Temperature = dto.Temperature,
                    Weight = dto.Weight,
                    RespiratoryRate = dto.RespiratoryRate,
                    BloodPressureHigh = dto.BloodPressureHigh,
                    BloodPressureLow = dto.BloodPressureLow,
                    HeartRate = dto.HeartRate,
                    SpO2 = dto.SpO2,
                    SubjectiveData = dto.SubjectiveData,
                    ObjectiveData = dto.ObjectiveData,
                    PositiveData = dto.PositiveData,
                    FollowUpPeriod = dto.FollowUpPeriod,
                    FollowUpData = dto.FollowUpData
                };

                // Staging runs before AddAsync, so if it throws (for example, specialty input with
                // no specialty service) no examination row has been written and the catch block
                // turns the exception into a failure.
                await StageSpecialtyValuesAsync(examination.Id, dto, cancellationToken);

                // Child rows use the Id of the entity returned by AddAsync rather than the local
                // object, keeping them tied to whatever the repository reports as saved.
                var createdExamination = await _examinationRepository.AddAsync(examination, cancellationToken);

                // Add diagnoses if any
                foreach (var diagnosisId in dto.DiagnosisIds)
                {
                    // Every entry in DiagnosisIds produces its own row; duplicate ids in the DTO
                    // are not collapsed and would produce duplicate links.
                    var diagnosis = new ExaminationDiagnosis
                    {
                        ExaminationId = createdExamination.Id,
                        DiagnosisId = diagnosisId
                    };
                    await _diagnosisRepository.AddAsync(diagnosis, cancellationToken);
                }

                // Add ICD-10 codes if any (skipped when online-only relationships are preserved).
                for (int i = 0; !dto.PreserveOnlineOnlyRelationships && i < dto.SelectedIcdCodeIds.Count; i++)
                {
                    // Order in SelectedIcdCodeIds decides primacy: for ids [A, B, C], A is saved
                    // with IsPrimary true and B and C with false; an empty list adds no codes and
                    // so no primary.
                    var examIcdCode = new ExaminationIcdCode
                    {
                        ExaminationId  = createdExamination.Id,
                        IcdCodeId      = dto.SelectedIcdCodeIds[i],
                        IsPrimary      = i == 0 // first one is primary
                    };
                    await _examIcdCodeRepository.AddAsync(examIcdCode, cancellationToken);
                }

                // Add prescriptions if any
                foreach (var prescription in dto.Prescriptions)
                {
                    if (prescription.MedicationId.HasValue) // Only save valid prescriptions
                    {
                        // Prescriptions without a MedicationId are dropped without any error, so a
                        // DTO with three rows of which one lacks a medication saves two.
                        var newPrescription = new Prescription
                        {
                            ExaminationId = createdExamination.Id,
                            MedicationId = prescription.MedicationId,
                            MedicationUsageId = prescription.MedicationUsageId,
                            Duration = prescription.Duration,
                            Notes = prescription.Notes
                        };
                        await _prescriptionRepository.AddAsync(newPrescription, cancellationToken);
                    }
                }

                // Add investigations if any
                foreach (var investigation in dto.Investigations.Where(i => i.InvestigationId != Guid.Empty))
                {
                    // Investigations whose InvestigationId is Guid.Empty are treated as unselected
                    // placeholders and skipped; unlike the update path, duplicate ids here are not
                    // collapsed.
                    var visitInvestigation = new VisitMedicalInvestigation
                    {
                        ExaminationId = createdExamination.Id,
                        InvestigationId = investigation.InvestigationId,
                        Result = investigation.Result,
                        Notes = investigation.Notes,
                        Priority = investigation.Priority
                    };
                    await _investigationRepository.AddAsync(visitInvestigation, cancellationToken);
                }

                // Retrieve the complete examination with all details
                var resultExamination = await _examinationRepository.GetExaminationWithDetailsAsync(createdExamination.Id, cancellationToken);
                // The examination is mapped from the reloaded entity rather than the local object
                // so related names such as medication and investigation names come from the
                // repository's detail load.
                var resultDto = MapToDto(resultExamination);
                if (_specialtyService != null)
                    await _specialtyService.LoadValuesAsync(new[] { resultDto }, cancellationToken);
                return OperationResult<ExaminationDto>.Success(resultDto);
            }
            catch (Exception ex)
            {
                return OperationResult<ExaminationDto>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Replaces the examination's scalar fields and resynchronises its child rows: diagnoses,
        /// prescriptions and, unless preserved, ICD codes are deleted and re-added, while
        /// investigations are matched by id and updated in place.
        /// </summary>
        public async Task<OperationResult<ExaminationDto>> UpdateExaminationAsync(
            ExaminationCreateUpdateDto dto,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // Update requires an id; a DTO without one fails here before any repository call,
                // which is why UpsertAsync routes such DTOs to create instead.
                if (!dto.Id.HasValue)
                {
                    return OperationResult<ExaminationDto>.Failure("Examination ID is required for update.");
                }

                // The detail load is needed because the sync steps below enumerate the existing
                // Diagnoses, IcdCodes, Prescriptions and Investigations collections to decide what
                // to delete.
                var examination = await _examinationRepository.GetExaminationWithDetailsAsync(dto.Id.Value, cancellationToken);
                if (examination == null)
                {
                    var result = new OperationResult<ExaminationDto>();
                    result.AddNotFoundError("Examination");
                    return result;
                }

                // As in create, staging runs before any field is changed or saved, so rejected
                // specialty input leaves the stored examination untouched.
                await StageSpecialtyValuesAsync(examination.Id, dto, cancellationToken);

                // Update scalar fields
                examination.Date = dto.Date;
                // BookingId is not among the copied fields, so the booking link set at creation is
                // kept even if the DTO carries a different one.
                examination.EmployeeId = dto.EmployeeId;
                examination.Temperature = dto.Temperature;
                examination.Weight = dto.Weight;
                examination.RespiratoryRate = dto.RespiratoryRate;
                examination.BloodPressureHigh = dto.BloodPressureHigh;
                examination.BloodPressureLow = dto.BloodPressureLow;
                examination.HeartRate = dto.HeartRate;
                examination.SpO2 = dto.SpO2;
                examination.SubjectiveData = dto.SubjectiveData;
                examination.ObjectiveData = dto.ObjectiveData;
                examination.PositiveData = dto.PositiveData;
                examination.FollowUpPeriod = dto.FollowUpPeriod;
                examination.FollowUpData = dto.FollowUpData;
                // The examination row is saved before its children are synced; a failure in a
                // later child step therefore leaves the new scalar values saved alongside partly
                // synced children.
                await _examinationRepository.UpdateAsync(examination, cancellationToken);

                // Sync diagnoses — remove all, re-add selected
                foreach (var existing in examination.Diagnoses.ToList())
                    await _diagnosisRepository.DeleteAsync(existing.Id, cancellationToken);
                // The existing rows are copied with ToList before deletion so the loop walks a
                // fixed snapshot, then one new row is added per selected diagnosis; re-added
                // diagnoses get new row ids even if unchanged.
                foreach (var diagnosisId in dto.DiagnosisIds)
                    await _diagnosisRepository.AddAsync(new ExaminationDiagnosis
                    {
                        ExaminationId = examination.Id,
                        DiagnosisId   = diagnosisId
                    }, cancellationToken);

                // Sync ICD codes — skipped when online-only relationships are preserved.
                if (!dto.PreserveOnlineOnlyRelationships)
                {
                    // When the preserve flag is set, this whole block is skipped, so existing ICD
                    // links are neither deleted nor replaced and SelectedIcdCodeIds is ignored.
                    foreach (var existing in examination.IcdCodes.ToList())
                        await _examIcdCodeRepository.DeleteAsync(existing.Id, cancellationToken);
                    // Primacy is reassigned from the new list order, so moving a code to the front
                    // of SelectedIcdCodeIds makes it the primary code on save.
                    for (int i = 0; i < dto.SelectedIcdCodeIds.Count; i++)
                        await _examIcdCodeRepository.AddAsync(new ExaminationIcdCode
                        {
                            ExaminationId = examination.Id,
                            IcdCodeId     = dto.SelectedIcdCodeIds[i],
                            IsPrimary     = i == 0
                        }, cancellationToken);
                }

                // Sync prescriptions — remove all, re-add valid ones
                foreach (var existing in examination.Prescriptions.ToList())
                    await _prescriptionRepository.DeleteAsync(existing.Id, cancellationToken);
                // All prior prescriptions were deleted above, so every kept prescription is stored
                // as a new row with a new id; entries lacking MedicationId are dropped as in
                // create.
                foreach (var rx in dto.Prescriptions)
                    if (rx.MedicationId.HasValue)
                        await _prescriptionRepository.AddAsync(new Prescription
                        {
                            ExaminationId     = examination.Id,
                            MedicationId      = rx.MedicationId,
                            MedicationUsageId = rx.MedicationUsageId,
                            Duration          = rx.Duration,
                            Notes             = rx.Notes
                        }, cancellationToken);

                // Sync investigations — keyed by InvestigationId so a row that is kept
                // (same id) is updated in place, not recreated.
                var wanted = dto.Investigations
                    .Where(i => i.InvestigationId != Guid.Empty)
                    .GroupBy(i => i.InvestigationId)
                    .Select(g => g.First())
                    .ToList();

                // Wanted holds one entry per distinct non-empty InvestigationId, keeping the
                // first: for inputs [X "a", X "b", Y], X with result "a" and Y remain. Each
                // existing row is then either deleted or matched, and matched entries are removed
                // from wanted.
                foreach (var existing in examination.Investigations.ToList())
                {
                    // Matching is on the catalogue InvestigationId, not the row Id, so a row
                    // survives as long as the same investigation stays selected.
                    var match = wanted.FirstOrDefault(w => w.InvestigationId == existing.InvestigationId);
                    if (match is null)
                    {
                        // No longer selected — delete the row.
                        await _investigationRepository.DeleteAsync(existing.Id, cancellationToken);
                    }
                    else
                    {
                        // Still selected — keep the row and refresh its fields.
                        wanted.Remove(match);
                        // A blank incoming result never erases a stored one: existing "positive"
                        // with incoming "" or "  " keeps "positive", while incoming "negative"
                        // replaces it. Notes and Priority have no such guard and are overwritten,
                        // including with null.
                        var newResult = string.IsNullOrWhiteSpace(match.Result) ? existing.Result : match.Result;
                        // UpdateAsync is only called when a field actually changes, so
                        // resubmitting identical investigations produces no writes for those rows.
                        if (existing.Result != newResult || existing.Notes != match.Notes || existing.Priority != match.Priority)
                        {
                            existing.Result   = newResult;
                            existing.Notes    = match.Notes;
                            existing.Priority = match.Priority;
                            await _investigationRepository.UpdateAsync(existing, cancellationToken);
                        }
                    }
                }
                // After matching, wanted holds only investigations with no existing row, and each
                // is added as new; with existing X and wanted [X, Z], only Z is added here.
                foreach (var investigation in wanted)
                    await _investigationRepository.AddAsync(new VisitMedicalInvestigation
                    {
                        ExaminationId   = examination.Id,
                        InvestigationId = investigation.InvestigationId,
                        Result          = investigation.Result,
                        Notes           = investigation.Notes,
                        Priority        = investigation.Priority
                    }, cancellationToken);

                // Return updated data
                var updatedExamination = await _examinationRepository.GetExaminationWithDetailsAsync(dto.Id.Value, cancellationToken);
                // The reload uses the same id as the initial load, so the returned DTO reflects
                // the deletions and additions made above.
                var resultDto = MapToDto(updatedExamination);
                if (_specialtyService != null)
                    await _specialtyService.LoadValuesAsync(new[] { resultDto }, cancellationToken);
                return OperationResult<ExaminationDto>.Success(resultDto);
            }
            catch (Exception ex)
            {
                return OperationResult<ExaminationDto>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Routing depends only on whether Id has a value: a DTO with an id that does not exist is
        /// sent to update and comes back as not found, not created.
        /// </summary>
        public Task<OperationResult<ExaminationDto>> UpsertAsync(
            ExaminationCreateUpdateDto dto,
            CancellationToken cancellationToken = default)
        {
            if (dto.Id.HasValue) return UpdateExaminationAsync(dto, cancellationToken);
            return CreateExaminationAsync(dto, cancellationToken);
        }

        /// <summary>
        /// Checks existence first so an unknown id returns a not-found result instead of whatever
        /// DeleteAsync would do; child rows are not deleted explicitly here.
        /// </summary>
        public async Task<OperationResult> DeleteExaminationAsync(
            Guid id,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // Existence check and delete are two separate repository calls, not one combined
                // operation.
                var exists = await _examinationRepository.ExistsAsync(id, cancellationToken);
                if (!exists)
                {
                    var result = new OperationResult();
                    result.AddNotFoundError("Examination");
                    return result;
                }

                await _examinationRepository.DeleteAsync(id, cancellationToken);
                return OperationResult.Success();
            }
            catch (Exception ex)
            {
                return OperationResult.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Forwards specialty input to the specialty service when present; otherwise accepts a DTO
        /// only if it carries no template id, custom vitals or section field values, and throws for
        /// any of those so they are not lost.
        /// </summary>
        private Task StageSpecialtyValuesAsync(Guid id, ExaminationCreateUpdateDto dto, CancellationToken cancellationToken)
        {
            if (_specialtyService != null)
                return _specialtyService.StageValuesAsync(id, dto, cancellationToken);
            // No specialty service wired: tolerate a plain examination,
            // but refuse to silently drop specialty input that cannot be persisted.
            if (dto.ExaminationTemplateId.HasValue || dto.CustomVitalValues.Count > 0 || dto.SectionFieldValues.Count > 0)
                throw new InvalidOperationException(
                    "Specialty examinations require the online clinic workspace.");
            // A plain examination with no specialty input and no specialty service completes
            // immediately with nothing staged.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Maps Examination entity to ExaminationDto
        /// </summary>
        private static ExaminationDto MapToDto(Examination examination)
        {
            // Child rows deleted in this context stay in the tracked collections, flagged deleted.
            // Missing navigation data maps to defaults rather than throwing: Guid.Empty and "" for
            // ids and names, "ICD-10" for the version, false for IsActive. PatientId and
            // PatientName are null when the booking is not loaded.
            return new ExaminationDto
            {
                Id = examination.Id,
                Date = examination.Date,
                BookingId = examination.BookingId,
                PatientId = examination.Booking?.PatientId,
                PatientName = examination.Booking?.Patient?.Name,
                EmployeeId = examination.EmployeeId,
                Temperature = examination.Temperature,
                Weight = examination.Weight,
                RespiratoryRate = examination.RespiratoryRate,
                BloodPressureHigh = examination.BloodPressureHigh,
                BloodPressureLow = examination.BloodPressureLow,
                HeartRate = examination.HeartRate,
                SpO2 = examination.SpO2,
                SubjectiveData = examination.SubjectiveData,
                ObjectiveData = examination.ObjectiveData,
                PositiveData = examination.PositiveData,
                FollowUpPeriod = examination.FollowUpPeriod,
                FollowUpData = examination.FollowUpData,
                Diagnoses = examination.Diagnoses.Where(d => !d.IsDeleted).Select(d => new DiagnosisDto
                {
                    Id          = d.Diagnosis?.Id ?? Guid.Empty,
                    Name        = d.Diagnosis?.Name ?? "",
                    Description = d.Diagnosis?.Description,
                    IcdCode     = d.Diagnosis?.IcdCode
                }).ToList(),
                SelectedIcdCodes = examination.IcdCodes.Where(ic => !ic.IsDeleted).Select(ic => new IcdCodeDto
                {
                    Id          = ic.IcdCode?.Id        ?? Guid.Empty,
                    Code        = ic.IcdCode?.Code       ?? "",
                    Description = ic.IcdCode?.Description ?? "",
                    Category    = ic.IcdCode?.Category,
                    IcdVersion  = ic.IcdCode?.IcdVersion ?? "ICD-10",
                    IsActive    = ic.IcdCode?.IsActive   ?? false
                }).ToList(),
                Prescriptions = examination.Prescriptions.Where(p => !p.IsDeleted).Select(p => new PrescriptionDto
                {
                    Id = p.Id,
                    MedicationId = p.MedicationId,
                    MedicationName = p.Medication?.Name,
                    MedicationUsageId = p.MedicationUsageId,
                    MedicationUsageName = p.MedicationUsage?.Name,
                    Duration = p.Duration,
                    Notes = p.Notes
                }).ToList(),
                Investigations = examination.Investigations.Where(i => !i.IsDeleted).Select(i => new InvestigationDto
                {
                    Id             = i.Investigation?.Id             ?? Guid.Empty,
                    Name           = i.Investigation?.Name           ?? "",
                    Description    = i.Investigation?.Description,
                    Category       = i.Investigation?.Category,
                    Result         = i.Result,
                    Notes          = i.Notes,
                    Priority       = i.Priority,
                    TurnaroundHours = i.Investigation?.TurnaroundHours
                }).ToList()
            };
        }
    }
}
