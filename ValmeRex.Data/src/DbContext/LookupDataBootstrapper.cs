using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;
using ValmeRex.Data.Tenancy;

namespace ValmeRex.Data.DbContext;

/// <summary>
/// Shared reference rows that every clinic reads (TenantId null) and the default clinical rules a
/// clinic starts with. Runs after the schema is in place; every step only adds what is missing.
/// </summary>
public static class LookupDataBootstrapper
{
    private static readonly DateTime SeedTimestamp = new(2026, 4, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// The global chronic conditions. The ids are fixed: the problem-list migration of the medical
    /// history flags refers to them.
    /// </summary>
    private static readonly (Guid Id, string Name)[] GlobalChronics =
    [
        (Guid.Parse("c4a0f6a1-0001-4d6e-9b1a-6e0f00000001"), "Diabetes"),
        (Guid.Parse("c4a0f6a1-0002-4d6e-9b1a-6e0f00000002"), "Hypertension"),
        (Guid.Parse("c4a0f6a1-0003-4d6e-9b1a-6e0f00000003"), "Heart disease"),
        (Guid.Parse("c4a0f6a1-0004-4d6e-9b1a-6e0f00000004"), "Asthma"),
        (Guid.Parse("c4a0f6a1-0005-4d6e-9b1a-6e0f00000005"), "Epilepsy"),
        (Guid.Parse("c4a0f6a1-0012-4d6e-9b1a-6e0f00000012"), "Bleeding disorder"),
    ];

    /// <summary>
    /// Chronic conditions that change how a patient may be treated; an active problem-list entry
    /// for one of them raises a critical patient alert.
    /// </summary>
    public static readonly IReadOnlySet<Guid> TreatmentCriticalChronicIds =
        GlobalChronics.Select(chronic => chronic.Id).ToHashSet();

    /// <summary>
    /// Adds the missing global lookup rows and gives the seeded default clinic its default
    /// clinical rules when it has none.
    /// </summary>
    public static async Task EnsureGlobalLookupsAsync(ServerDbContext context, CancellationToken cancellationToken = default)
    {
        var chronicIds = GlobalChronics.Select(chronic => chronic.Id).ToList();
        var existingChronics = await context.Chronics.IgnoreQueryFilters()
            .Where(chronic => chronicIds.Contains(chronic.Id))
            .Select(chronic => chronic.Id)
            .ToListAsync(cancellationToken);
        foreach (var (id, name) in GlobalChronics.Where(chronic => !existingChronics.Contains(chronic.Id)))
        {
            context.Chronics.Add(new Chronic { Id = id, Name = name, CreatedAt = SeedTimestamp });
        }

        // The global diagnoses are the ones the default rules suggest; their ids derive from the
        // rule, so a repeated seed finds the same rows.
        var diagnoses = BuildDefaultClinicalRules(Guid.Empty, stableIds: true);
        var diagnosisIds = diagnoses.Select(rule => rule.Id).ToList();
        var existingDiagnoses = await context.Diagnoses.IgnoreQueryFilters()
            .Where(diagnosis => diagnosisIds.Contains(diagnosis.Id))
            .Select(diagnosis => diagnosis.Id)
            .ToListAsync(cancellationToken);
        foreach (var rule in diagnoses.Where(rule => !existingDiagnoses.Contains(rule.Id)))
        {
            context.Diagnoses.Add(new Diagnosis
            {
                Id = rule.Id, Name = rule.SuggestedDiagnosis!, Description = rule.Name,
                IcdCode = rule.SuggestedIcdCode, CreatedAt = SeedTimestamp
            });
        }

        var defaultTenantExists = await context.Tenants.IgnoreQueryFilters()
            .AnyAsync(tenant => tenant.Id == TenantConstants.DefaultTenantId, cancellationToken);
        var defaultTenantHasRules = await context.ClinicalRules.IgnoreQueryFilters()
            .AnyAsync(rule => rule.TenantId == TenantConstants.DefaultTenantId, cancellationToken);
        if (defaultTenantExists && !defaultTenantHasRules)
        {
            context.ClinicalRules.AddRange(BuildDefaultClinicalRules(TenantConstants.DefaultTenantId, stableIds: true));
        }

        // Global rows are saved without a tenant, which SaveChanges allows only inside this scope.
        using (context.BeginGlobalSyncReferenceWrite())
        {
            await context.SaveChangesAsync(cancellationToken);
        }
    }

    /// <summary>
    /// The diagnosis-suggestion rules a new clinic starts with. Each rule's Condition lists symptom
    /// keywords separated by ';'. With stableIds the ids derive from the tenant and the rule, so a
    /// repeated seed finds the same rows; otherwise every call gives new ids.
    /// </summary>
    public static List<ClinicalRule> BuildDefaultClinicalRules(Guid tenantId, bool stableIds)
    {
        var rules = new List<ClinicalRule>();
        var priority = 0;

        void Add(string name, string condition, string diagnosis, string icdCode, ClinicalRuleSeverity severity,
            string message, string recommendation, string? specialty = null)
        {
            priority += 10;
            rules.Add(new ClinicalRule
            {
                Id = stableIds ? StableId(tenantId, priority) : Guid.NewGuid(),
                TenantId = tenantId,
                Name = name,
                RuleType = ClinicalRuleType.DiagnosisSuggestion,
                Severity = severity,
                Specialty = specialty,
                Condition = condition,
                Message = message,
                Recommendation = recommendation,
                SuggestedDiagnosis = diagnosis,
                SuggestedIcdCode = icdCode,
                Priority = priority,
                IsActive = true,
            });
        }

        Add("Acute coronary syndrome", "chest pain; chest tightness; pain radiating to the arm; pain radiating to the jaw",
            "Chest pain, suspected acute coronary syndrome", "R07.4", ClinicalRuleSeverity.Critical,
            "Chest pain may be cardiac.", "Obtain an ECG and troponin without delay.");
        Add("Asthma exacerbation", "wheezing; shortness of breath; breathlessness",
            "Asthma exacerbation", "J45.9", ClinicalRuleSeverity.Warning,
            "Wheeze or breathlessness suggests airway obstruction.", "Check peak flow and oxygen saturation.");
        Add("Influenza-like illness", "fever; cough; body aches; chills",
            "Influenza-like illness", "J11.1", ClinicalRuleSeverity.Warning,
            "Fever with cough and aches suggests influenza.", "Assess hydration and respiratory rate.");
        Add("Upper respiratory tract infection", "sore throat; runny nose; nasal congestion; sneezing",
            "Acute upper respiratory infection", "J06.9", ClinicalRuleSeverity.Info,
            "Symptoms match a common upper respiratory infection.", "Symptomatic care; review if fever persists.");
        Add("Acute gastroenteritis", "diarrhea; diarrhoea; vomiting; abdominal cramps",
            "Gastroenteritis", "A09", ClinicalRuleSeverity.Warning,
            "Diarrhoea and vomiting suggest gastroenteritis.", "Assess dehydration; advise oral rehydration.");
        Add("Urinary tract infection", "dysuria; burning urination; urinary urgency",
            "Urinary tract infection", "N39.0", ClinicalRuleSeverity.Warning,
            "Urinary symptoms suggest infection.", "Perform a urinalysis.");
        Add("Diabetes mellitus", "excessive thirst; polydipsia; polyuria; frequent urination",
            "Type 2 diabetes mellitus", "E11.9", ClinicalRuleSeverity.Warning,
            "Thirst and frequent urination suggest hyperglycaemia.", "Check blood glucose and HbA1c.");
        Add("Migraine", "migraine; throbbing headache; photophobia; aura",
            "Migraine", "G43.9", ClinicalRuleSeverity.Info,
            "Headache features suggest migraine.", "Screen for red-flag headache features.");
        Add("Dental caries", "toothache; tooth sensitivity; cavity",
            "Dental caries", "K02.9", ClinicalRuleSeverity.Info,
            "Tooth pain or sensitivity suggests caries.", "Examine and radiograph the affected tooth.", "Dental");
        Add("Pulpitis", "night pain; lingering pain; pain with hot drinks",
            "Pulpitis", "K04.0", ClinicalRuleSeverity.Warning,
            "Lingering or night pain suggests pulpal inflammation.", "Perform vitality testing.", "Dental");

        return rules;
    }

    /// <summary>
    /// A version-5-style id from the tenant id and the rule's priority, so the same tenant and rule
    /// always give the same id.
    /// </summary>
    private static Guid StableId(Guid tenantId, int priority)
    {
        var bytes = tenantId.ToByteArray();
        var hash = System.Security.Cryptography.SHA256.HashData(
            [.. bytes, .. System.Text.Encoding.UTF8.GetBytes("clinical-rule:" + priority)]);
        var id = hash[..16];
        id[7] = (byte)((id[7] & 0x0F) | 0x50);
        id[8] = (byte)((id[8] & 0x3F) | 0x80);
        return new Guid(id);
    }
}
