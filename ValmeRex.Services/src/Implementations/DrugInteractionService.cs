using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class DrugInteractionService : IDrugInteractionService
{
    private readonly ClinicDbContext _context;

    public DrugInteractionService(ClinicDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// ADR screen for a new prescription.
    ///
    /// <paramref name="drugNames"/> are the drugs the doctor is about to prescribe — free
    /// text, exactly as typed on the form. They are checked two ways, together:
    ///
    /// <list type="bullet">
    ///   <item>
    ///     <description>
    ///     Against the patient's active medication statements
    ///     (<see cref="MedicationStatement"/>, active status only). This is what makes a
    ///     <em>stored</em> interaction still fire when the other drug is entered by name,
    ///     uppercase, or with a dose attached ("ASPIRIN 150 MG").
    ///     </description>
    ///   </item>
    ///   <item>
    ///     <description>
    ///     Against the other drugs being prescribed in the same request — prescribing a
    ///     known interacting pair produces an alert.
    ///     </description>
    ///   </item>
    /// </list>
    /// </summary>
    public async Task<OperationResult<DrugInteractionCheckResultDto>> CheckInteractionsAsync(
        Guid patientId, IEnumerable<string> drugNames, CancellationToken ct = default)
    {
        try
        {
            // Blank entries are dropped and the rest trimmed. A null sequence throws here and
            // comes back as a failure.
            var names = drugNames.Where(d => !string.IsNullOrWhiteSpace(d)).Select(d => d.Trim()).ToList();
            var result = new DrugInteractionCheckResultDto();

            // ---- 1. Drugs being prescribed now, each resolved to its master-list entry -----
            var checkedDrugs = await DescribeAsync(names, ct);

            // ---- 2. Drugs the patient is already on -----------------------------------------
            var activeDrugs = await _context.Set<MedicationStatement>()
                .Where(m => m.PatientId == patientId && m.Status == MedicationStatementStatus.Active)
                .Select(m => new
                {
                    m.MedicationId,
                    m.MedicationName,
                    Name    = m.Medication != null ? m.Medication.Name : null,
                    Generic = m.Medication != null ? m.Medication.GenericName : null
                })
                .ToListAsync(ct);

            // The statement's own MedicationName comes first, so it becomes the Label shown as the
            // other drug.
            var activeTerms = activeDrugs
                .Select(m => new DrugTerms(m.MedicationId, new[] { m.MedicationName, m.Name, m.Generic }))
                .ToList();

            // ---- 3. Match both directions, without double-reporting ------------------------
            var found = new Dictionary<Guid, DrugInteractionDto>();

            for (var i = 0; i < checkedDrugs.Count; i++)
            {
                // Each prescribed drug is paired only with the prescribed drugs after it plus all
                // active drugs. Two prescribed drugs are therefore compared once, from the earlier
                // one's side.
                var rest = checkedDrugs.Skip(i + 1).Concat(activeTerms).ToList();

                // With nothing to pair against, the catalogue queries for this drug are skipped.
                if (rest.Count == 0)
                    continue;

                foreach (var di in await FindInteractionsOfAsync(checkedDrugs[i], ct))
                {
                    // The partner is whichever side of the record is not the drug checked.
                    var otherSide = checkedDrugs[i].Matches(di.MedicationId1, di.Drug1Name)
                        ? (di.MedicationId2, di.Drug2Name)
                        : (di.MedicationId1, di.Drug1Name);

                    // SameDrugAs keeps a drug from pairing with itself, for example when
                    // prescribing a drug the patient is already active on.
                    var other = rest.FirstOrDefault(o =>
                        !o.SameDrugAs(checkedDrugs[i]) && o.Matches(otherSide.Item1, otherSide.Item2));

                    // Results are keyed by record id, so each catalogue record is reported once,
                    // with the labels of the first pairing found.
                    if (other is null || found.ContainsKey(di.Id))
                        continue;

                    var dto = MapInteraction(di);
                    dto.CheckedDrugName = checkedDrugs[i].Label;
                    dto.OtherDrugName   = other.Label;

                    found.Add(di.Id, dto);
                }
            }

            result.Interactions.AddRange(found.Values);

            // ---- 4. Allergy crossover --------------------------------------------------------
            var allergies = await _context.Set<PatientAllergy>()
                .Where(a => a.PatientId == patientId && a.IsActive)
                .ToListAsync(ct);

            // The allergy screen uses the trimmed typed names, not master-list terms, and a plain
            // two-way substring test. Allergen "penicillin" matches "Penicillin V 250 mg", and the
            // typed name "amox" matches allergen "amoxicillin". One alert is added per matching
            // name and allergy pair.
            foreach (var drugName in names)
            {
                var drugLower = drugName.ToLower();
                foreach (var allergy in allergies.Where(a =>
                    drugLower.Contains(a.AllergenName.ToLower()) || a.AllergenName.ToLower().Contains(drugLower)))
                {
                    result.AllergyAlerts.Add(new AllergyAlertDto
                    {
                        DrugName = drugName,
                        AllergenName = allergy.AllergenName,
                        Reaction = allergy.Reaction,
                        Severity = allergy.Severity
                    });
                }
            }

            // This is set for allergy alerts too, not only for drug pairs.
            result.HasInteractions = result.Interactions.Count > 0 || result.AllergyAlerts.Count > 0;
            return OperationResult<DrugInteractionCheckResultDto>.Success(result);
        }
        catch (Exception ex)
        {
            // Every exception, cancellation included, becomes a failed result carrying its
            // message.
            return OperationResult<DrugInteractionCheckResultDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Public free-text lookup (browse the interaction list by drug name). Case-insensitive.
    /// </summary>
    public async Task<OperationResult<IEnumerable<DrugInteractionDto>>> GetKnownInteractionsAsync(
        string drugName, CancellationToken ct = default)
    {
        try
        {
            // Matches an exact whole name on either side, so "aspirin 150 mg" finds nothing here.
            var name = drugName.ToLower();
            var interactions = await _context.Set<DrugInteraction>()
                .Where(di => di.Drug1Name.ToLower() == name || di.Drug2Name.ToLower() == name)
                .ToListAsync(ct);

            return OperationResult<IEnumerable<DrugInteractionDto>>.Success(
                interactions.Select(MapInteraction));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<DrugInteractionDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<DrugInteractionDto>> AddInteractionAsync(DrugInteractionDto dto, CancellationToken ct = default)
    {
        try
        {
            var d1 = dto.Drug1Name.ToLower();
            var d2 = dto.Drug2Name.ToLower();
            // The duplicate check ignores case and side order: (A, B) and (b, a) are the same
            // pair.
            var exists = await _context.Set<DrugInteraction>()
                .AnyAsync(di => (di.Drug1Name.ToLower() == d1 && di.Drug2Name.ToLower() == d2) ||
                                (di.Drug1Name.ToLower() == d2 && di.Drug2Name.ToLower() == d1), ct);
            if (exists)
                return OperationResult<DrugInteractionDto>.Failure("This drug interaction already exists.");

            // The master-list ids are looked up by name, not copied from the DTO. Severity is
            // stored as the enum's name and parsed back by MapInteraction.
            var interaction = new DrugInteraction
            {
                MedicationId1    = await MedicationIdAsync(_context, d1, ct),
                MedicationId2    = await MedicationIdAsync(_context, d2, ct),
                Drug1Name        = dto.Drug1Name,
                Drug2Name        = dto.Drug2Name,
                Severity         = dto.Severity.ToString(),
                Description      = dto.Description,
                ClinicalEffect   = dto.ClinicalEffect,
                ManagementAction = dto.ManagementAction
            };
            _context.Set<DrugInteraction>().Add(interaction);
            await _context.SaveChangesAsync(ct);
            return OperationResult<DrugInteractionDto>.Success(MapInteraction(interaction));
        }
        catch (Exception ex)
        {
            return OperationResult<DrugInteractionDto>.Failure(ex.Message);
        }
    }

    /// <summary>The master-list medication of that name, in any case; empty when there is none.</summary>
    internal static Task<Guid> MedicationIdAsync(ClinicDbContext context, string? name, CancellationToken ct) =>
        context.Medications.Where(m => m.Name.ToLower() == (name ?? string.Empty).Trim().ToLower())
            .Select(m => m.Id).FirstOrDefaultAsync(ct);

    public async Task<OperationResult> DeleteInteractionAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var interaction = await _context.Set<DrugInteraction>().FindAsync([id], ct);
            // A missing id is reported as a not-found error rather than as an exception message.
            if (interaction is null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("DrugInteraction");
                return notFound;
            }
            _context.Set<DrugInteraction>().Remove(interaction);
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<PatientAllergyDto>>> GetPatientAllergiesAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            var allergies = await _context.Set<PatientAllergy>()
                .Where(a => a.PatientId == patientId)
                .OrderByDescending(a => a.IsActive)
                .ThenBy(a => a.AllergenName)
                .ToListAsync(ct);
            return OperationResult<IEnumerable<PatientAllergyDto>>.Success(allergies.Select(MapAllergy));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<PatientAllergyDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<PatientAllergyDto>> AddAllergyAsync(PatientAllergyCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // Only active records count as duplicates, so a deactivated allergy can be recorded
            // again as a new row.
            var exists = await _context.Set<PatientAllergy>()
                .AnyAsync(a => a.PatientId == dto.PatientId &&
                               a.AllergenName.ToLower() == dto.AllergenName.ToLower() && a.IsActive, ct);
            if (exists)
                return OperationResult<PatientAllergyDto>.Failure("This allergy is already recorded for the patient.");

            var allergy = new PatientAllergy
            {
                PatientId    = dto.PatientId,
                AllergenName = dto.AllergenName,
                AllergenType = dto.AllergenType,
                Reaction     = dto.Reaction,
                Severity     = dto.Severity,
                OnsetDate    = dto.OnsetDate,
                IsActive     = true
            };
            _context.Set<PatientAllergy>().Add(allergy);
            await _context.SaveChangesAsync(ct);
            return OperationResult<PatientAllergyDto>.Success(MapAllergy(allergy));
        }
        catch (Exception ex)
        {
            return OperationResult<PatientAllergyDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeactivateAllergyAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var allergy = await _context.Set<PatientAllergy>().FindAsync([id], ct);
            if (allergy is null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("PatientAllergy");
                return notFound;
            }
            // The row is kept but no longer screened, and it no longer blocks re-adding the same
            // allergen.
            allergy.IsActive = false;
            allergy.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteAllergyAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var allergy = await _context.Set<PatientAllergy>().FindAsync([id], ct);
            if (allergy is null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("PatientAllergy");
                return notFound;
            }
            _context.Set<PatientAllergy>().Remove(allergy);
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    // ================================================================
    //  Matching a typed name to a master-list drug
    // ================================================================

    /// <summary>
    /// One drug as the ADR engine sees it: its master-list id when it could be resolved,
    /// plus every name by which it can be referred to.
    /// </summary>
    private sealed record DrugTerms(Guid? MedicationId, IReadOnlyList<string> Names, string Label)
    {
        public DrugTerms(Guid? medicationId, IEnumerable<string> names)
            : this(medicationId, Clean(names), names.FirstOrDefault(n => !string.IsNullOrWhiteSpace(n))?.Trim() ?? "")
        {
        }

        /// <summary>
        /// Blanks are dropped, so a null GenericName adds nothing. The rest are trimmed, lowercased
        /// with the invariant culture and de-duplicated.
        /// </summary>
        private static List<string> Clean(IEnumerable<string> names) =>
            names.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim().ToLowerInvariant()).Distinct().ToList();

        /// <summary>
        /// Does this drug correspond to the given interaction record?
        /// Match by master-list id when this drug has one, otherwise by a word-boundary
        /// name comparison — never a bare substring test, which would accept a dose or a
        /// molecule embedded in a drug's name.
        /// </summary>
        public bool Matches(Guid medicationId, string? name) =>
            MedicationId is { } id && id != Guid.Empty && id == medicationId
            || !string.IsNullOrWhiteSpace(name) && Names.Any(n => ContainsWord(n, name.Trim().ToLowerInvariant()));

        /// <summary>
        /// Two drugs are the same when both carry the same non-empty master id, or when they share
        /// any cleaned name.
        /// </summary>
        public bool SameDrugAs(DrugTerms other) =>
            MedicationId is { } id && id != Guid.Empty && other.MedicationId is { } oid && id == oid
            || Names.Intersect(other.Names).Any();

        /// <summary>
        /// Its only caller passes lowercase text and word, so the ordinal search is effectively
        /// case-insensitive. A boundary is the string edge or any character that is not a letter or
        /// digit: "aspirin" is found in "aspirin 150 mg" and "co-aspirin" but not in "aspirinate".
        /// </summary>
        private static bool ContainsWord(string text, string word)
        {
            var i = text.IndexOf(word, StringComparison.Ordinal);
            while (i >= 0)
            {
                var end = i + word.Length;
                var leftOk  = i == 0 || !char.IsLetterOrDigit(text[i - 1]);
                var rightOk = end == text.Length || !char.IsLetterOrDigit(text[end]);
                if (leftOk && rightOk)
                    return true;
                // Resuming one character on lets a later whole-word hit count after an earlier
                // embedded one, as in "aspirinate aspirin".
                i = text.IndexOf(word, i + 1, StringComparison.Ordinal);
            }
            return false;
        }
    }

    /// <summary>
    /// Resolve each free-text drug name to its master-list terms (generic name for a brand,
    /// and vice versa). An unrecognised name still yields terms built from what was typed,
    /// so a brand/generic pair is caught even before it is added to the medication master.
    /// </summary>
    private async Task<List<DrugTerms>> DescribeAsync(List<string> names, CancellationToken ct)
    {
        // Names are lowered and de-duplicated only for the query. The result still has one entry
        // per input name, in input order, duplicates included.
        var lowered = names.Select(n => n.ToLower()).Distinct().ToList();

        // Only Medication.Name is matched, in full and ignoring case. A typed generic name or a
        // name with a dose stays unresolved, with a null id and the typed name only.
        var medicines = await _context.Set<Medication>()
            .Where(m => lowered.Contains(m.Name.ToLower()))
            .Select(m => new { m.Id, m.Name, m.GenericName })
            .ToListAsync(ct);

        return names.Select(n =>
        {
            // If several master entries share the name, the first one returned is used.
            var med = medicines.FirstOrDefault(m =>
                string.Equals(m.Name, n, StringComparison.OrdinalIgnoreCase));

            return new DrugTerms(med?.Id, new[] { n, med?.GenericName });
        }).ToList();
    }

    /// <summary>
    /// Interaction-catalogue rows that mention the typed name on either side. The name is
    /// matched by word boundary, not substring, so it cannot hit an unrelated token.
    /// </summary>
    private async Task<List<DrugInteraction>> FindInteractionsOfAsync(
        DrugTerms drug, CancellationToken ct)
    {
        // An unresolved drug gets Guid.Empty, which skips the id lookup. Matches also ignores
        // empty ids, so such a drug matches by name only.
        var id = drug.MedicationId ?? Guid.Empty;

        // Narrow by id and by name first, then confirm with the same word-boundary rule
        // used for the patient's own medication records.
        var candidates = new Dictionary<Guid, DrugInteraction>();

        if (id != Guid.Empty)
        {
            foreach (var di in await _context.Set<DrugInteraction>()
                .Where(di => di.MedicationId1 == id || di.MedicationId2 == id)
                .ToListAsync(ct))
                candidates.TryAdd(di.Id, di);
        }

        foreach (var name in drug.Names)
        {
            // The database filter is a plain substring prefilter, so it can overfetch. It keeps a
            // row when the typed name contains the record's lowercased name, and the word-boundary
            // check below makes the final decision. Blank record names are excluded because every
            // string contains the empty string, which would pull in every row.
            foreach (var di in await _context.Set<DrugInteraction>()
                .Where(di =>
                    (di.Drug1Name != null && di.Drug1Name != "" && name.Contains(di.Drug1Name.ToLower())) ||
                    (di.Drug2Name != null && di.Drug2Name != "" && name.Contains(di.Drug2Name.ToLower())))
                .ToListAsync(ct))
                candidates.TryAdd(di.Id, di);
        }

        // Only records where either side matches, by id or by whole-word name, are kept.
        return candidates.Values.Where(di => drug.Matches(di.MedicationId1, di.Drug1Name)
                                          || drug.Matches(di.MedicationId2, di.Drug2Name)).ToList();
    }

    private static DrugInteractionDto MapInteraction(DrugInteraction di) => new()
    {
        Id = di.Id,
        Drug1Name = di.Drug1Name,
        Drug2Name = di.Drug2Name,
        Severity = Enum.TryParse<InteractionSeverity>(di.Severity, out var sev) ? sev : InteractionSeverity.Moderate,
        Description = di.Description,
        ClinicalEffect = di.ClinicalEffect,
        ManagementAction = di.ManagementAction
    };

    private static PatientAllergyDto MapAllergy(PatientAllergy a) => new()
    {
        Id = a.Id,
        PatientId = a.PatientId,
        PatientName = a.Patient?.Name ?? "",
        AllergenName = a.AllergenName,
        AllergenType = a.AllergenType,
        Type = a.Type,
        Reaction = a.Reaction,
        Severity = Enum.TryParse<AllergySeverity>(a.Severity, out var sev) ? sev : AllergySeverity.Moderate,
        Status = a.Status,
        OnsetDate = a.OnsetDate,
        ResolvedDate = a.ResolvedDate,
        Notes = a.Notes,
        VerifiedBy = a.VerifiedBy,
        IsActive = a.IsActive
    };
}
