/*
 * Manages a catalog of allergens, the allergies recorded for each patient, and a table of known
 * drug-drug interactions, and returns every outcome as an OperationResult. Reads and writes go
 * through generic repositories, while the shared ClinicDbContext is queried directly for
 * medications. Patient allergies are deactivated rather than removed, and every read of them
 * filters on IsActive, so a deactivated row drops out of lists and out of interaction checks.
 * CheckInteractionsAsync ties the parts together: it reports stored interactions among the given
 * medications, then matches the patient's active drug allergies against those medications by name.
 * Each public method catches any exception and turns its message into a failed result instead of
 * throwing.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations
{
    /// <summary>
    /// Implements IAllergyService – manages allergen catalog and patient allergies.
    /// </summary>
    public class AllergyService : IAllergyService
    {
        private readonly IRepository<Allergen> _allergenRepository;
        private readonly IRepository<PatientAllergy> _patientAllergyRepository;
        private readonly IRepository<DrugInteraction> _interactionRepository;
        /// <summary>
        /// Used directly, outside the repositories, to load Medications during interaction checks
        /// and to resolve medication names when an interaction is created.
        /// </summary>
        private readonly ClinicDbContext _context;

        public AllergyService(
            IRepository<Allergen> allergenRepository,
            IRepository<PatientAllergy> patientAllergyRepository,
            IRepository<DrugInteraction> interactionRepository,
            ClinicDbContext context)
        {
            _allergenRepository = allergenRepository;
            _patientAllergyRepository = patientAllergyRepository;
            _interactionRepository = interactionRepository;
            _context = context;
        }

        public async Task<OperationResult<IEnumerable<AllergenDto>>> GetAllAllergensAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // Sorting happens in the query and Select keeps that order; an empty table gives a
                // successful empty list.
                var allergens = await _allergenRepository.Query().OrderBy(a => a.Name).ToListAsync(cancellationToken);
                return OperationResult<IEnumerable<AllergenDto>>.Success(allergens.Select(MapAllergenToDto));
            }
            catch (Exception ex)
            {
                // Any exception, including cancellation through the token, becomes a failed result
                // carrying the exception message rather than propagating.
                return OperationResult<IEnumerable<AllergenDto>>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<AllergenDto>> CreateAllergenAsync(AllergenDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                // An unrecognised or null category falls back to Other. A null Name throws on
                // Trim, and the catch below reports that as a failure.
                var entity = new Allergen { Name = dto.Name.Trim(), Category = Enum.TryParse<AllergenCategory>(dto.Category, out var c) ? c : AllergenCategory.Other, Description = dto.Description?.Trim() };
                var created = await _allergenRepository.AddAsync(entity, cancellationToken);
                return OperationResult<AllergenDto>.Success(MapAllergenToDto(created));
            }
            catch (Exception ex)
            {
                return OperationResult<AllergenDto>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult> DeleteAllergenAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try
            {
                await _allergenRepository.DeleteAsync(id, cancellationToken);
                return OperationResult.Success();
            }
            catch (Exception ex)
            {
                return OperationResult.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<IEnumerable<PatientAllergyDto>>> GetPatientAllergiesAsync(Guid patientId, CancellationToken cancellationToken = default)
        {
            try
            {
                // Allergen is included so the ordering, and the name and category in the DTO, can
                // read it.
                var allergies = await _patientAllergyRepository.Query()
                    .Include(pa => pa.Allergen)
                    .Where(pa => pa.PatientId == patientId && pa.IsActive)
                    .OrderBy(pa => pa.Allergen.Name)
                    .ToListAsync(cancellationToken);
                return OperationResult<IEnumerable<PatientAllergyDto>>.Success(allergies.Select(MapPatientAllergyToDto));
            }
            catch (Exception ex)
            {
                return OperationResult<IEnumerable<PatientAllergyDto>>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<PatientAllergyDto>> AddPatientAllergyAsync(PatientAllergyCreateDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                // Severity text that does not parse falls back to Moderate and is stored as the
                // enum name, so MapPatientAllergyToDto can parse it back; new rows always start
                // active.
                var entity = new PatientAllergy
                {
                    PatientId = dto.PatientId,
                    AllergenId = dto.AllergenId,
                    Severity = (Enum.TryParse<AllergySeverity>(dto.Severity, out var sev) ? sev : AllergySeverity.Moderate).ToString(),
                    Reaction = dto.Reaction?.Trim(),
                    OnsetDate = dto.OnsetDate,
                    Notes = dto.Notes?.Trim(),
                    IsActive = true
                };
                var created = await _patientAllergyRepository.AddAsync(entity, cancellationToken);
                // The saved row is read again with Allergen included, because the DTO takes the
                // allergen name and category from that navigation and the entity returned by
                // AddAsync may not have it loaded.
                return OperationResult<PatientAllergyDto>.Success(
                    MapPatientAllergyToDto(await _patientAllergyRepository.Query().Include(pa => pa.Allergen).FirstOrDefaultAsync(pa => pa.Id == created.Id, cancellationToken)));
            }
            catch (Exception ex)
            {
                return OperationResult<PatientAllergyDto>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<PatientAllergyDto>> UpdatePatientAllergyAsync(Guid id, PatientAllergyCreateDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                var entity = await _patientAllergyRepository.GetByIdAsync(id, cancellationToken);
                // A missing id gives a not-found result instead of an exception.
                if (entity == null) { var r = new OperationResult<PatientAllergyDto>(); r.AddNotFoundError("PatientAllergy"); return r; }

                // Every editable field is overwritten from the DTO, so a null Reaction or Notes
                // clears the stored value; PatientId and IsActive keep their stored values.
                entity.AllergenId = dto.AllergenId;
                entity.Severity = (Enum.TryParse<AllergySeverity>(dto.Severity, out var sev) ? sev : AllergySeverity.Moderate).ToString();
                entity.Reaction = dto.Reaction?.Trim();
                entity.OnsetDate = dto.OnsetDate;
                entity.Notes = dto.Notes?.Trim();
                entity.ModifiedAt = DateTime.UtcNow;

                await _patientAllergyRepository.UpdateAsync(entity, cancellationToken);
                return OperationResult<PatientAllergyDto>.Success(
                    MapPatientAllergyToDto(await _patientAllergyRepository.Query().Include(pa => pa.Allergen).FirstOrDefaultAsync(pa => pa.Id == id, cancellationToken)));
            }
            catch (Exception ex)
            {
                return OperationResult<PatientAllergyDto>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult> RemovePatientAllergyAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try
            {
                var entity = await _patientAllergyRepository.GetByIdAsync(id, cancellationToken);
                if (entity == null) { var r = new OperationResult(); r.AddNotFoundError("PatientAllergy"); return r; }
                // The row stays in storage but is hidden from GetPatientAllergiesAsync and ignored
                // by CheckInteractionsAsync, since both filter on IsActive.
                entity.IsActive = false;
                entity.ModifiedAt = DateTime.UtcNow;
                await _patientAllergyRepository.UpdateAsync(entity, cancellationToken);
                return OperationResult.Success();
            }
            catch (Exception ex)
            {
                return OperationResult.Failure(ex.Message);
            }
        }

        // ── Drug Interactions ────────────────────────────────────────────────

        public async Task<OperationResult<DrugInteractionCheckResult>> CheckInteractionsAsync(
            Guid patientId, List<Guid> medicationIds, CancellationToken cancellationToken = default)
        {
            try
            {
                var result = new DrugInteractionCheckResult();

                // Check drug-drug interactions
                var interactions = await _interactionRepository.Query()
                    .Include(di => di.Medication1)
                    .Include(di => di.Medication2)
                    .Where(di => medicationIds.Contains(di.MedicationId1) && medicationIds.Contains(di.MedicationId2))
                    .ToListAsync(cancellationToken);

                // A row is kept only when both of its medication ids are in the request, so a pair
                // stored in either order is found: with ids [A, B, C], a stored pair (C, A)
                // matches, while (A, D) does not.
                result.Interactions = interactions.Select(MapInteractionToDto).ToList();
                result.HasInteractions = result.Interactions.Count > 0;

                // Check allergy-drug conflicts (patient allergies vs medication names)
                var patientAllergies = (await _patientAllergyRepository.Query()
                    .Include(pa => pa.Allergen)
                    .Where(pa => pa.PatientId == patientId && pa.IsActive && (pa.Allergen == null ? pa.Type == AllergyType.Drug : pa.Allergen.Category == AllergenCategory.Drug))
                    .ToListAsync(cancellationToken))
                    .Where(pa => !string.IsNullOrWhiteSpace(pa.Allergen?.Name ?? pa.AllergenName))
                    .ToList();

                // The allergy query keeps only active drug allergies. Rows linked to an Allergen
                // qualify by its category, and unlinked free-text rows by their own Type. Rows
                // whose effective name is blank are dropped after loading, so the lower-casing
                // below never meets null.
                if (patientAllergies.Count > 0)
                {
                    // Matching is a case-insensitive substring test on the medication name. An
                    // allergy named "Penicillin" matches a medication named "Penicillin V
                    // Potassium", because "penicillin v potassium" contains "penicillin".
                    var allergenNames = patientAllergies.Select(pa => (pa.Allergen?.Name ?? pa.AllergenName).ToLower()).ToList();
                    var medications = await _context.Medications
                        .Where(m => medicationIds.Contains(m.Id))
                        .ToListAsync(cancellationToken);

                    foreach (var med in medications)
                    {
                        // For each medication that contains at least one allergen name, every
                        // allergy whose name it contains is added, once per such medication.
                        if (allergenNames.Any(a => med.Name.ToLower().Contains(a)))
                        {
                            result.AllergyConflicts.AddRange(
                                patientAllergies.Where(pa => med.Name.ToLower().Contains((pa.Allergen?.Name ?? pa.AllergenName).ToLower()))
                                    .Select(MapPatientAllergyToDto));
                        }
                    }
                    // HasAllergyConflicts is set only inside this branch; when the patient has no
                    // qualifying allergies, the medication query is skipped.
                    result.HasAllergyConflicts = result.AllergyConflicts.Count > 0;
                }

                return OperationResult<DrugInteractionCheckResult>.Success(result);
            }
            catch (Exception ex)
            {
                return OperationResult<DrugInteractionCheckResult>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<IEnumerable<DrugInteractionDto>>> GetAllInteractionsAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                var interactions = await _interactionRepository.Query()
                    .Include(di => di.Medication1)
                    .Include(di => di.Medication2)
                    .OrderBy(di => di.Medication1.Name)
                    .ToListAsync(cancellationToken);
                return OperationResult<IEnumerable<DrugInteractionDto>>.Success(interactions.Select(MapInteractionToDto));
            }
            catch (Exception ex)
            {
                return OperationResult<IEnumerable<DrugInteractionDto>>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<DrugInteractionDto>> CreateInteractionAsync(DrugInteractionDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                // A non-empty id takes precedence, and Guid.Empty is what sends that side to
                // DrugInteractionService.MedicationIdAsync with the given name.
                var entity = new DrugInteraction
                {
                    // The form names the medications; a name is looked up in the master list.
                    MedicationId1 = dto.MedicationId1 != Guid.Empty ? dto.MedicationId1 : await DrugInteractionService.MedicationIdAsync(_context, dto.MedicationName1, cancellationToken),
                    MedicationId2 = dto.MedicationId2 != Guid.Empty ? dto.MedicationId2 : await DrugInteractionService.MedicationIdAsync(_context, dto.MedicationName2, cancellationToken),
                    Severity = dto.Severity.ToString(),
                    Description = dto.Description,
                    Recommendation = dto.Recommendation
                };
                var created = await _interactionRepository.AddAsync(entity, cancellationToken);
                // The created entity is mapped without a reload, so the medication names in the
                // result depend on whether AddAsync returns the navigations loaded. Severity is
                // stored as the enum name, which the mapper parses back.
                return OperationResult<DrugInteractionDto>.Success(MapInteractionToDto(created));
            }
            catch (Exception ex)
            {
                return OperationResult<DrugInteractionDto>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult> DeleteInteractionAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try
            {
                await _interactionRepository.DeleteAsync(id, cancellationToken);
                return OperationResult.Success();
            }
            catch (Exception ex)
            {
                return OperationResult.Failure(ex.Message);
            }
        }
        
        /// <summary>
        /// Category is exposed as the enum name, the same text CreateAllergenAsync parses on input.
        /// </summary>
        private static AllergenDto MapAllergenToDto(Allergen a) => new()
        {
            Id = a.Id,
            Name = a.Name,
            Category = a.Category.ToString(),
            Description = a.Description
        };

        /// <summary>
        /// Alias of GetPatientAllergiesAsync, so it returns only active allergies.
        /// </summary>
        public Task<OperationResult<IEnumerable<PatientAllergyDto>>> GetByPatientAsync(Guid patientId, CancellationToken cancellationToken = default)
            => GetPatientAllergiesAsync(patientId, cancellationToken);

        public async Task<OperationResult<PatientAllergyDto>> CreateOrUpdateAsync(PatientAllergyCreateUpdateDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                PatientAllergy entity;

                // An Id that is present and not Guid.Empty selects an update. A null Id or
                // Guid.Empty creates a new row for dto.PatientId.
                if (dto.Id.HasValue && dto.Id.Value != Guid.Empty)
                {
                    // An unknown id throws here, and the catch below reports that message as a
                    // failure, unlike the not-found error that UpdatePatientAllergyAsync adds.
                    entity = await _patientAllergyRepository.GetByIdAsync(dto.Id.Value, cancellationToken)
                              ?? throw new InvalidOperationException("PatientAllergy not found");
                    entity.ModifiedAt = DateTime.UtcNow;
                }
                else
                {
                    entity = new PatientAllergy { PatientId = dto.PatientId };
                }

                // This path writes the free-text AllergenName and Type, not AllergenId; the mapper
                // still prefers a linked Allergen's name when one exists. PatientId is set only on
                // creation, so an update keeps the stored patient.
                entity.AllergenName = dto.AllergenName;
                entity.Type = dto.Type;
                entity.Severity = dto.Severity.ToString();
                entity.Status = dto.Status;
                entity.Reaction = dto.Reaction?.Trim();
                entity.OnsetDate = dto.OnsetDate;
                entity.Notes = dto.Notes?.Trim();
                // IsActive follows Status, so saving any status other than Active hides the row
                // from GetPatientAllergiesAsync and from interaction checks.
                entity.IsActive = dto.Status == AllergyStatus.Active;

                // The Id test is repeated because the branch above only loaded or built the
                // object. For a new row, the entity returned by AddAsync replaces the local one so
                // its Id is available for the reload.
                if (dto.Id.HasValue && dto.Id.Value != Guid.Empty)
                    await _patientAllergyRepository.UpdateAsync(entity, cancellationToken);
                else
                    entity = await _patientAllergyRepository.AddAsync(entity, cancellationToken);

                // The row is read again with Allergen included, so a linked allergen's name and
                // category reach the DTO.
                var saved = await _patientAllergyRepository.Query().Include(pa => pa.Allergen).FirstOrDefaultAsync(pa => pa.Id == entity.Id, cancellationToken);
                return OperationResult<PatientAllergyDto>.Success(MapPatientAllergyToDto(saved));
            }
            catch (Exception ex)
            {
                return OperationResult<PatientAllergyDto>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Delegates to RemovePatientAllergyAsync, so it deactivates the allergy instead of
        /// removing the row.
        /// </summary>
        public Task<OperationResult> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
            => RemovePatientAllergyAsync(id, cancellationToken);

        /// <summary>
        /// The name and category come from the linked Allergen when it is loaded. Otherwise the
        /// name falls back to the free-text field and the category is null. Stored severity text
        /// that does not parse becomes Moderate.
        /// </summary>
        private static PatientAllergyDto MapPatientAllergyToDto(PatientAllergy pa) => new()
        {
            Id = pa.Id,
            PatientId = pa.PatientId,
            AllergenId = pa.AllergenId,
            AllergenName = pa.Allergen?.Name ?? pa.AllergenName,
            AllergenCategory = pa.Allergen?.Category.ToString(),
            Type = pa.Type,
            Severity = Enum.TryParse<AllergySeverity>(pa.Severity, out var sev) ? sev : AllergySeverity.Moderate,
            Status = pa.Status,
            Reaction = pa.Reaction,
            OnsetDate = pa.OnsetDate,
            IsActive = pa.IsActive,
            Notes = pa.Notes
        };

        /// <summary>
        /// Medication names are null when the navigations are not loaded, and severity text that
        /// does not parse becomes Minor.
        /// </summary>
        private static DrugInteractionDto MapInteractionToDto(DrugInteraction di) => new()
        {
            Id = di.Id,
            MedicationId1 = di.MedicationId1,
            MedicationName1 = di.Medication1?.Name,
            MedicationId2 = di.MedicationId2,
            MedicationName2 = di.Medication2?.Name,
            Severity = Enum.TryParse<InteractionSeverity>(di.Severity, out var s) ? s : InteractionSeverity.Minor,
            Description = di.Description,
            Recommendation = di.Recommendation
        };
    }
}
