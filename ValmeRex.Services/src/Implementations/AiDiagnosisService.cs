/*
 * Produces diagnosis suggestions by matching active diagnosis-suggestion clinical rules against
 * symptom text, saves them, and returns them as DTOs; it also lists a patient's stored suggestions
 * and marks one as accepted. GetSuggestionsAsync loads rules ordered by priority and then name,
 * and turns each matching rule into a suggestion whose confidence comes from the rule's severity.
 * When no rule matches, it adds a single general-examination suggestion instead. Each public
 * method uses the injected context and turns any exception into a failed OperationResult carrying
 * the exception message. MapSuggestion is the shared projection used by both read paths.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class AiDiagnosisService : IAiDiagnosisService
{
    private readonly ClinicDbContext _context;

    public AiDiagnosisService(ClinicDbContext context) => _context = context;

    public async Task<OperationResult<IEnumerable<AiDiagnosisSuggestionDto>>> GetSuggestionsAsync(AiDiagnosisRequestDto request, CancellationToken ct = default)
    {
        try
        {
            var suggestions = new List<AiDiagnosisSuggestion>();
            // A null symptom text becomes empty, which no keyword can match, so the request falls
            // through to the general-examination suggestion.
            var symptoms = (request.Symptoms ?? string.Empty).ToLower();

            // Evaluate rules of type DiagnosisSuggestion against the reported symptoms.
            var rules = await _context.Set<ClinicalRule>()
                .Where(r => r.IsActive && r.RuleType == ClinicalRuleType.DiagnosisSuggestion)
                .OrderBy(r => r.Priority)
                .ThenBy(r => r.Name)
                .ToListAsync(ct);

            // The result list follows rule order (priority, then name), and each matching rule
            // adds exactly one suggestion.
            foreach (var rule in rules)
            {
                if (MatchesSymptomKeywords(rule.Condition, symptoms))
                {
                    // For example, Message "Possible flu." with Recommendation "Rest" gives
                    // "Possible flu. Recommendation: Rest", while a blank recommendation leaves
                    // only the message.
                    var reasoning = string.IsNullOrWhiteSpace(rule.Recommendation)
                        ? rule.Message
                        : rule.Message + " Recommendation: " + rule.Recommendation;

                    // A rule without a SuggestedDiagnosis is reported under its own Name.
                    suggestions.Add(new AiDiagnosisSuggestion
                    {
                        PatientId = request.PatientId,
                        ExaminationId = request.ExaminationId,
                        SuggestedDiagnosis = string.IsNullOrWhiteSpace(rule.SuggestedDiagnosis) ? rule.Name : rule.SuggestedDiagnosis,
                        IcdCode = rule.SuggestedIcdCode,
                        ConfidenceScore = ConfidenceForSeverity(rule.Severity),
                        InputSummary = request.Symptoms,
                        Reasoning = reasoning,
                        SuggestedAt = DateTime.UtcNow,
                        ModelVersion = "rule-engine-v2"
                    });
                }
            }

            // Fallback so the engine always answers when no rule matches.
            if (suggestions.Count == 0)
            {
                // Its fixed confidence of 0.5 sits below the lowest severity-based value of 0.55.
                suggestions.Add(new AiDiagnosisSuggestion
                {
                    PatientId = request.PatientId,
                    ExaminationId = request.ExaminationId,
                    SuggestedDiagnosis = "General Examination",
                    IcdCode = "Z00.0",
                    ConfidenceScore = 0.5,
                    InputSummary = request.Symptoms,
                    Reasoning = "No specific pattern matched; recommend general examination",
                    SuggestedAt = DateTime.UtcNow,
                    ModelVersion = "rule-engine-v2"
                });
            }

            // All new suggestions, including the fallback, are written in one SaveChangesAsync
            // call, so if saving throws the caller gets only the failure message.
            _context.Set<AiDiagnosisSuggestion>().AddRange(suggestions);
            await _context.SaveChangesAsync(ct);

            // Mapping runs after the save, so the DTOs carry the entity values as they stand once
            // saving has finished.
            return OperationResult<IEnumerable<AiDiagnosisSuggestionDto>>.Success(
                suggestions.Select(s => MapSuggestion(s)).ToList());
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<AiDiagnosisSuggestionDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// A rule matches when any of its comma separated condition keywords appears in the symptom text.
    /// </summary>
    private static bool MatchesSymptomKeywords(string? condition, string symptomsLower)
    {
        // A rule with a blank condition never matches, whatever the symptoms.
        if (string.IsNullOrWhiteSpace(condition)) return false;
        // For example, "fever; cough |" yields "fever" and "cough". Trimming and dropping empty
        // entries matters because an empty keyword would be contained in any text.
        var keywords = condition.Split(new[] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return keywords.Length > 0 && keywords.Any(k => symptomsLower.Contains(k, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// This maps severity to confidence: Critical 0.90, Blocking 0.85, Warning 0.70, and every
    /// other severity 0.55.
    /// </summary>
    private static double ConfidenceForSeverity(ClinicalRuleSeverity severity) => severity switch
    {
        ClinicalRuleSeverity.Critical => 0.90,
        ClinicalRuleSeverity.Blocking => 0.85,
        ClinicalRuleSeverity.Warning => 0.70,
        _ => 0.55
    };

    public async Task<OperationResult<IEnumerable<AiDiagnosisSuggestionDto>>> GetHistoryAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Soft-deleted suggestions are left out and the newest come first; Include loads the
            // patient so MapSuggestion can fill PatientName.
            var history = await _context.Set<AiDiagnosisSuggestion>()
                .Include(s => s.Patient)
                .Where(s => s.PatientId == patientId && !s.IsDeleted)
                .OrderByDescending(s => s.SuggestedAt)
                .Select(s => MapSuggestion(s))
                .ToListAsync(ct);

            return OperationResult<IEnumerable<AiDiagnosisSuggestionDto>>.Success(history);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<AiDiagnosisSuggestionDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> AcceptSuggestionAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // A lookup by key that finds nothing returns a not-found error instead of throwing.
            var suggestion = await _context.Set<AiDiagnosisSuggestion>().FindAsync(new object[] { id }, ct);
            if (suggestion == null)
            {
                var result = new OperationResult();
                result.AddNotFoundError("Suggestion");
                return result;
            }

            // Accepting the same suggestion again sets the flag again and refreshes ModifiedAt.
            suggestion.WasAccepted = true;
            suggestion.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);

            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// PatientName is empty whenever the Patient navigation is not loaded.
    /// </summary>
    private static AiDiagnosisSuggestionDto MapSuggestion(AiDiagnosisSuggestion s) => new()
    {
        Id = s.Id,
        PatientId = s.PatientId,
        PatientName = s.Patient?.Name ?? "",
        ExaminationId = s.ExaminationId,
        SuggestedDiagnosis = s.SuggestedDiagnosis,
        IcdCode = s.IcdCode,
        ConfidenceScore = s.ConfidenceScore,
        InputSummary = s.InputSummary,
        Reasoning = s.Reasoning,
        WasAccepted = s.WasAccepted,
        SuggestedAt = s.SuggestedAt,
        ModelVersion = s.ModelVersion
    };
}
