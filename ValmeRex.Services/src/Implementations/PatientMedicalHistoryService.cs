/*
 * Keeps one medical-history record per patient and turns it, with allergy and condition rows, into
 * the alert list a consultation opens with. Reads always return a DTO, even when no history row
 * exists, and fill Allergies from active PatientAllergy rows resolved to names. Saves check that
 * the patient exists and the guardian rule, upsert the history row, diff the allergy chips against
 * the active allergy rows, commit it all in one SaveChangesAsync and then re-read the result. Each
 * public method catches exceptions and returns the message as a failed OperationResult instead of
 * throwing.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Household medical history + proactive red-flag detection.
/// Stores the YES/NO answers once per patient (upsert), then derives a
/// severity-ranked alert list every consultation starts with so the
/// doctor never misses a flag.
/// </summary>
public class PatientMedicalHistoryService : IPatientMedicalHistoryService
{
    /// <summary>
    /// Serves both tracked and no-tracking queries; changes staged by SaveMedicalHistoryAsync and
    /// SyncAllergiesAsync stay pending on this context until the single SaveChangesAsync.
    /// </summary>
    private readonly ClinicDbContext _context;
    /// <summary>
    /// Used only by RequiresGuardianAsync, to read the current clinic profile.
    /// </summary>
    private readonly ValmeRexProfileService _clinicProfiles;

    public PatientMedicalHistoryService(
        ClinicDbContext context,
        ValmeRexProfileService clinicProfiles)
    {
        _context = context;
        _clinicProfiles = clinicProfiles;
    }

    #region Read / Save

    public async Task<OperationResult<PatientMedicalHistoryDto>> GetMedicalHistoryAsync(
        Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            var row = await _context.PatientMedicalHistories
                .AsNoTracking()
                .FirstOrDefaultAsync(h => h.PatientId == patientId && !h.IsDeleted, cancellationToken);

            // With no stored row the DTO carries only PatientId, so a first visit gets an empty
            // form rather than a not-found result.
            var dto = row is null
                ? new PatientMedicalHistoryDto { PatientId = patientId }
                : MapToDto(row);

            // allergies live in their own table (shared with consultations)
            var allergies = await ActiveAllergiesAsync(patientId, cancellationToken);
            // Allergies are read whether or not a history row exists, so allergies recorded
            // elsewhere still show on a new form.
            dto.Allergies = allergies.Select(a => a.Name).ToList();

            return OperationResult<PatientMedicalHistoryDto>.Success(dto);
        }
        catch (Exception ex)
        {
            // Any database or mapping exception ends here as a failure carrying only its message.
            return OperationResult<PatientMedicalHistoryDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<PatientMedicalHistoryDto>> SaveMedicalHistoryAsync(
        PatientMedicalHistoryDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var patient = await _context.Patients
                .FirstOrDefaultAsync(p => p.Id == dto.PatientId && !p.IsDeleted, cancellationToken);
            if (patient is null)
            {
                var notFound = new OperationResult<PatientMedicalHistoryDto>();
                notFound.AddNotFoundError("Patient");
                return notFound;
            }

            // Thanks to the short-circuit, the clinic profile is only looked up when no guardian
            // name was entered.
            var needsGuardian = string.IsNullOrWhiteSpace(dto.GuardianName)
                                && await RequiresGuardianAsync(patient, cancellationToken);
            if (needsGuardian)
                return OperationResult<PatientMedicalHistoryDto>.Failure(
                    "Enter the guardian of this patient (under 18).");

            // Tracked query (no AsNoTracking), so the assignments made by MapFromDto are picked up
            // by SaveChangesAsync.
            var row = await _context.PatientMedicalHistories
                .FirstOrDefaultAsync(h => h.PatientId == dto.PatientId && !h.IsDeleted, cancellationToken);
            if (row is null)
            {
                row = new PatientMedicalHistory { PatientId = dto.PatientId };
                _context.PatientMedicalHistories.Add(row);
            }
            else
            {
                // Only updates stamp ModifiedAt; a new row leaves it unset.
                row.ModifiedAt = DateTime.UtcNow;
            }

            MapFromDto(dto, row);
            // Stamped on every successful save, whether it inserts or updates.
            row.LastReviewedAt = DateTime.UtcNow;

            // allergy chips → shared PatientAllergy rows (matched by name,
            // so the consultation notepad stays in sync)
            await SyncAllergiesAsync(dto.PatientId, dto.Allergies, cancellationToken);

            // Commits the history row and the allergy soft-deletes and inserts together;
            // SyncAllergiesAsync only stages them.
            await _context.SaveChangesAsync(cancellationToken);

            var saved = MapToDto(row);
            // Read again after the commit so soft-deleted chips drop out and new snapshot rows
            // appear in the returned DTO.
            var allergies = await ActiveAllergiesAsync(dto.PatientId, cancellationToken);
            saved.Allergies = allergies.Select(a => a.Name).ToList();
            return OperationResult<PatientMedicalHistoryDto>.Success(saved);
        }
        catch (Exception ex)
        {
            return OperationResult<PatientMedicalHistoryDto>.Failure(ex.Message);
        }
    }

    #endregion

    #region Red-flag alerts

    /// <summary>
    /// Every red flag the consultation must show before the doctor
    /// writes anything, most severe first.
    /// </summary>
    public async Task<OperationResult<List<PatientAlertDto>>> GetAlertsAsync(
        Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            // Items are appended in this order: allergies, history flags, conditions by name, then
            // the minor alert. The final sort keeps that order inside each severity group.
            var alerts = new List<PatientAlertDto>();

            // allergies — always critical
            var allergies = await ActiveAllergiesAsync(patientId, cancellationToken);
            foreach (var a in allergies)
                alerts.Add(new PatientAlertDto
                {
                    Kind = PatientAlertKind.Allergy,
                    Detail = a.Name,
                    Critical = true
                });

            var history = await _context.PatientMedicalHistories
                .AsNoTracking()
                .FirstOrDefaultAsync(h => h.PatientId == patientId && !h.IsDeleted, cancellationToken);

            // Without a history row no flag alerts are added, but allergies, conditions and the
            // minor alert are still produced.
            if (history is not null)
            {
                Add(history.TakesAnticoagulants, PatientAlertKind.Anticoagulants, critical: true,
                    detail: history.AnticoagulantName);
                Add(history.TakesBisphosphonates, PatientAlertKind.Bisphosphonates, critical: true);
                // PregnancyWeeks null gives a null detail; for example, 12 gives the detail "12".
                Add(history.IsPregnant, PatientAlertKind.Pregnancy, critical: true,
                    detail: history.PregnancyWeeks?.ToString());
                Add(history.IsBreastfeeding, PatientAlertKind.Breastfeeding, critical: false);
                Add(history.Smokes, PatientAlertKind.Smoker, critical: false);
            }

            // active conditions; critical when the chronic id is treatment-critical
            var conditions = await _context.PatientConditions
                .AsNoTracking()
                .Where(c => c.PatientId == patientId
                            && !c.IsDeleted
                            && (c.ClinicalStatus == PatientConditionClinicalStatus.Active
                                || c.ClinicalStatus == PatientConditionClinicalStatus.Recurrence
                                || c.ClinicalStatus == PatientConditionClinicalStatus.Relapse))
                .OrderBy(c => c.ConditionName)
                .Select(c => new { c.ConditionName, c.ChronicId })
                .ToListAsync(cancellationToken);

            // Critical only when ChronicId is set and listed in TreatmentCriticalChronicIds; a
            // condition with no ChronicId is never critical.
            foreach (var c in conditions)
                alerts.Add(new PatientAlertDto
                {
                    Kind = PatientAlertKind.MedicalCondition,
                    Detail = c.ConditionName,
                    Critical = c.ChronicId is { } cid
                               && LookupDataBootstrapper.TreatmentCriticalChronicIds.Contains(cid)
                });

            // minors
            var birthDate = await _context.Patients
                .AsNoTracking()
                .Where(p => p.Id == patientId)
                .Select(p => (DateTime?)p.BirthDate)
                .FirstOrDefaultAsync(cancellationToken);
            // A patient who turns 18 today has a birth date equal to the cutoff, which is not
            // greater, so no alert is added. If the patient is not found the query yields null and
            // this step is skipped.
            if (birthDate is { } dob && dob > DateTime.Today.AddYears(-18))
                alerts.Add(new PatientAlertDto
                {
                    Kind = PatientAlertKind.MinorWithGuardian,
                    Detail = history?.GuardianName, // guardian name if recorded
                    Critical = false
                });

            // Local function that captures alerts; C# allows its use above its declaration. It
            // appends an alert only when the flag is true.
            void Add(bool when, PatientAlertKind kind, bool critical, string? detail = null)
            {
                if (when) alerts.Add(new PatientAlertDto
                {
                    Kind = kind, Critical = critical, Detail = detail
                });
            }

            // critical first, stable inside each group
            return OperationResult<List<PatientAlertDto>>.Success(
                alerts.OrderByDescending(a => a.Critical).ToList());
        }
        catch (Exception ex)
        {
            return OperationResult<List<PatientAlertDto>>.Failure(ex.Message);
        }
    }

    #endregion

    #region Helpers

    /// <summary>Active allergies resolved to display names (snapshot or registry).</summary>
    private async Task<List<(PatientAllergy Row, string Name)>> ActiveAllergiesAsync(
        Guid patientId, CancellationToken cancellationToken)
    {
        // Tracked, not AsNoTracking, because SyncAllergiesAsync edits these same row instances to
        // soft-delete them.
        var rows = await _context.PatientAllergies
            .Where(a => a.PatientId == patientId && !a.IsDeleted
                        && a.Status == AllergyStatus.Active)
            .ToListAsync(cancellationToken);

        // OfType<Guid> drops rows with a null AllergenId, which rely on their snapshot name only.
        var allergenIds = rows.Select(a => a.AllergenId).OfType<Guid>().ToList();
        // With no catalog ids the Allergens query is skipped and an empty dictionary is used.
        var allergenNames = allergenIds.Count == 0
            ? new()
            : await _context.Allergens.AsNoTracking()
                .Where(a => allergenIds.Contains(a.Id))
                .ToDictionaryAsync(a => a.Id, a => a.Name, cancellationToken);

        // Name precedence: the non-blank snapshot AllergenName, then the catalog name, else empty.
        // Empty names are filtered out, so such rows are neither shown nor touched by
        // SyncAllergiesAsync.
        return rows.Select(a => (
                Row: a,
                Name: string.IsNullOrWhiteSpace(a.AllergenName)
                    ? (a.AllergenId is { } id && allergenNames.TryGetValue(id, out var n) ? n : string.Empty)
                    : a.AllergenName!))
            .Where(a => a.Name.Length > 0)
            .ToList();
    }

    /// <summary>
    /// Diff the chip list against the existing active allergy rows.
    /// Names kept (case-insensitive) stay; removed chips get soft-deleted;
    /// new names get added as snapshot rows (type Other, no allergen FK).
    /// </summary>
    private async Task SyncAllergiesAsync(
        Guid patientId, IEnumerable<string> wanted, CancellationToken cancellationToken)
    {
        // Normalises the chips: for example, [" Penicillin", "penicillin ", ""] becomes
        // ["Penicillin"]; the first spelling wins among case-insensitive duplicates.
        var names = wanted
            .Select(n => n.Trim())
            .Where(n => n.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        var existing = await ActiveAllergiesAsync(patientId, cancellationToken);

        // Soft-deletes each active allergy whose resolved name matches no chip, ignoring case;
        // catalog-linked rows are matched by their catalog name.
        foreach (var (row, _) in existing.Where(e => !names.Contains(e.Name, StringComparer.OrdinalIgnoreCase)))
        {
            row.IsDeleted = true;
            row.ModifiedAt = DateTime.UtcNow;
        }

        // Only names with no case-insensitive match are added, so changing a chip's letter case
        // keeps the existing row and its stored spelling.
        foreach (var name in names.Where(n =>
                     !existing.Any(e => string.Equals(e.Name, n, StringComparison.OrdinalIgnoreCase))))
        {
            // Staged only; the caller's SaveChangesAsync writes it.
            _context.PatientAllergies.Add(new PatientAllergy
            {
                PatientId = patientId,
                AllergenName = name,          // snapshot — no catalog FK
                Type = AllergyType.Other,
                Status = AllergyStatus.Active
            });
        }
    }

    /// <summary>Under 18 in a clinic whose profile asks for a guardian (or a paediatric clinic) — needs the guardian fields.</summary>
    private async Task<bool> RequiresGuardianAsync(Patient patient, CancellationToken cancellationToken)
    {
        // Adults return false before the profile lookup. Someone born exactly 18 years ago today
        // counts as an adult, because the comparison is <=.
        if (patient.BirthDate <= DateTime.Today.AddYears(-18))
            return false;

        var profile = await _clinicProfiles.GetCurrentProfileAsync(cancellationToken);
        // With no clinic profile, no guardian is required even for a minor.
        return profile is not null && (profile.RequiresGuardian || profile.ClinicType == ClinicType.Pediatric);
    }

    /// <summary>
    /// Leaves Allergies unset; both callers fill it from ActiveAllergiesAsync.
    /// </summary>
    private static PatientMedicalHistoryDto MapToDto(PatientMedicalHistory h) => new()
    {
        PatientId = h.PatientId,
        TakesAnticoagulants = h.TakesAnticoagulants,
        AnticoagulantName = h.AnticoagulantName,
        TakesBisphosphonates = h.TakesBisphosphonates,
        IsPregnant = h.IsPregnant,
        PregnancyWeeks = h.PregnancyWeeks,
        IsBreastfeeding = h.IsBreastfeeding,
        Smokes = h.Smokes,
        CurrentMedications = h.CurrentMedications,
        OtherConditions = h.OtherConditions,
        NationalId = h.NationalId,
        GuardianName = h.GuardianName,
        GuardianPhone = h.GuardianPhone,
        GuardianRelation = h.GuardianRelation,
        LastReviewedAt = h.LastReviewedAt
    };

    private static void MapFromDto(PatientMedicalHistoryDto dto, PatientMedicalHistory h)
    {
        h.TakesAnticoagulants = dto.TakesAnticoagulants;
        // The drug name is cleared whenever the flag is false, so a stale name can't survive
        // unticking the box.
        h.AnticoagulantName = dto.TakesAnticoagulants ? Trim(dto.AnticoagulantName) : null;
        h.TakesBisphosphonates = dto.TakesBisphosphonates;
        h.IsPregnant = dto.IsPregnant;
        // Likewise, weeks are kept only while IsPregnant is true.
        h.PregnancyWeeks = dto.IsPregnant ? dto.PregnancyWeeks : null;
        h.IsBreastfeeding = dto.IsBreastfeeding;
        h.Smokes = dto.Smokes;
        h.CurrentMedications = Trim(dto.CurrentMedications);
        h.OtherConditions = Trim(dto.OtherConditions);
        h.NationalId = Trim(dto.NationalId);
        h.GuardianName = Trim(dto.GuardianName);
        h.GuardianPhone = Trim(dto.GuardianPhone);
        h.GuardianRelation = Trim(dto.GuardianRelation);
    }

    /// <summary>
    /// Empty or whitespace-only text becomes null, so blanks are stored as null; for example, "
    /// Ana " becomes "Ana".
    /// </summary>
    private static string? Trim(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    #endregion
}
