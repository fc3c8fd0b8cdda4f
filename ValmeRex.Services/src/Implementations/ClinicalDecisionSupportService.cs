/*
 * Keeps clinical rules and alerts in two repositories and checks a patient against the active
 * rules to raise new alerts. Rules can be listed, created, updated and deleted. Alerts can be
 * listed (active ones only), created, acknowledged and dismissed. EvaluatePatientAsync loads the
 * active rules by priority, matches allergy rules against the patient's active allergies and
 * vital-sign rules against their latest examination, then saves each alert it builds. Every public
 * method catches exceptions and returns an OperationResult failure carrying the exception message
 * instead of throwing.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class ClinicalDecisionSupportService : ValmeRexalDecisionSupportService
{
    private readonly IRepository<ClinicalRule> _ruleRepo;
    private readonly IRepository<ClinicalAlert> _alertRepo;
    /// <summary>
    /// Used only by EvaluatePatientAsync, to read patient allergies and examinations, which have no
    /// repository here.
    /// </summary>
    private readonly ClinicDbContext _context;

    public ClinicalDecisionSupportService(
        IRepository<ClinicalRule> ruleRepo,
        IRepository<ClinicalAlert> alertRepo,
        ClinicDbContext context)
    {
        _ruleRepo = ruleRepo;
        _alertRepo = alertRepo;
        _context = context;
    }

    // ================= RULES =================
    public async Task<OperationResult<IEnumerable<ClinicalRuleDto>>> GetRulesAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Lower Priority values come first, and rules with the same priority are sorted by
            // name, so priorities 2, 1, 1 come back as both priority-1 rules alphabetically, then
            // the priority-2 rule.
            var rules = await _ruleRepo.Query()
                .OrderBy(r => r.Priority)
                .ThenBy(r => r.Name)
                .ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<ClinicalRuleDto>>.Success(rules.Select(MapRuleToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ClinicalRuleDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ClinicalRuleDto>> CreateRuleAsync(ClinicalRuleDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // A RuleType or Severity string that does not parse falls back to Custom or Info. A
            // null Name, Condition or Message throws on Trim and comes back as a failure result.
            // Whitespace-only diagnosis or ICD code values are stored as null.
            var entity = new ClinicalRule
            {
                Name = dto.Name.Trim(),
                RuleType = Enum.TryParse<ClinicalRuleType>(dto.RuleType, out var rt) ? rt : ClinicalRuleType.Custom,
                Severity = Enum.TryParse<ClinicalRuleSeverity>(dto.Severity, out var s) ? s : ClinicalRuleSeverity.Info,
                Specialty = dto.Specialty?.Trim(),
                Condition = dto.Condition.Trim(),
                Message = dto.Message.Trim(),
                Recommendation = dto.Recommendation?.Trim(),
                IsActive = dto.IsActive,
                Priority = dto.Priority,
                SuggestedDiagnosis = string.IsNullOrWhiteSpace(dto.SuggestedDiagnosis) ? null : dto.SuggestedDiagnosis.Trim(),
                SuggestedIcdCode = string.IsNullOrWhiteSpace(dto.SuggestedIcdCode) ? null : dto.SuggestedIcdCode.Trim()
            };
            await _ruleRepo.AddAsync(entity, cancellationToken);
            // Reads the new rule back by the Id it has after AddAsync, so the DTO reflects the
            // stored row.
            return OperationResult<ClinicalRuleDto>.Success(MapRuleToDto(await _ruleRepo.Query().FirstOrDefaultAsync(r => r.Id == entity.Id, cancellationToken)!));
        }
        catch (Exception ex)
        {
            return OperationResult<ClinicalRuleDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ClinicalRuleDto>> UpdateRuleAsync(ClinicalRuleDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _ruleRepo.Query().FirstOrDefaultAsync(r => r.Id == dto.Id, cancellationToken);
            // An unknown Id gives a failure result, not an exception.
            if (entity == null) return OperationResult<ClinicalRuleDto>.Failure("Rule not found");
            entity.Name = dto.Name.Trim();
            entity.Condition = dto.Condition.Trim();
            entity.Message = dto.Message.Trim();
            entity.Recommendation = dto.Recommendation?.Trim();
            entity.Specialty = dto.Specialty?.Trim();
            entity.IsActive = dto.IsActive;
            entity.Priority = dto.Priority;
            entity.SuggestedDiagnosis = string.IsNullOrWhiteSpace(dto.SuggestedDiagnosis) ? null : dto.SuggestedDiagnosis.Trim();
            entity.SuggestedIcdCode = string.IsNullOrWhiteSpace(dto.SuggestedIcdCode) ? null : dto.SuggestedIcdCode.Trim();
            // Unlike CreateRuleAsync, a RuleType or Severity that does not parse leaves the stored
            // value unchanged instead of resetting it to Custom or Info.
            if (Enum.TryParse<ClinicalRuleType>(dto.RuleType, out var rt))
                entity.RuleType = rt;
            if (Enum.TryParse<ClinicalRuleSeverity>(dto.Severity, out var s))
                entity.Severity = s;
            await _ruleRepo.UpdateAsync(entity, cancellationToken);
            // Maps the updated tracked entity directly, without reading it back.
            return OperationResult<ClinicalRuleDto>.Success(MapRuleToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<ClinicalRuleDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteRuleAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            await _ruleRepo.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    // ================= ALERTS =================
    public async Task<OperationResult<IEnumerable<ClinicalAlertDto>>> GetActiveAlertsAsync(Guid? patientId = null, CancellationToken cancellationToken = default)
    {
        try
        {
            // Only Active alerts are returned. Rule and Patient are included so the DTO can carry
            // RuleName and PatientName.
            var query = _alertRepo.Query()
                .Include(a => a.Rule)
                .Include(a => a.Patient)
                .Where(a => a.Status == ClinicalAlertStatus.Active);
            // With no patientId, active alerts for all patients are returned.
            if (patientId.HasValue)
                query = query.Where(a => a.PatientId == patientId.Value);
            // Sorted by the stored Severity value in descending order, then newest CreatedAt first
            // within each severity.
            var results = await query.OrderByDescending(a => a.Severity).ThenByDescending(a => a.CreatedAt).ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<ClinicalAlertDto>>.Success(results.Select(MapAlertToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ClinicalAlertDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ClinicalAlertDto>> CreateAlertAsync(ClinicalAlertCreateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // AlertType is parsed into ClinicalRuleType and stored as that enum's string. An
            // unrecognised value becomes "Custom", so stored alert types always name a
            // ClinicalRuleType member. New alerts always start Active.
            var entity = new ClinicalAlert
            {
                PatientId = dto.PatientId,
                ExaminationId = dto.ExaminationId,
                RuleId = dto.RuleId,
                AlertType = (Enum.TryParse<ClinicalRuleType>(dto.AlertType, out var at) ? at : ClinicalRuleType.Custom).ToString(),
                Severity = Enum.TryParse<ClinicalRuleSeverity>(dto.Severity, out var s) ? s : ClinicalRuleSeverity.Info,
                Title = dto.Title.Trim(),
                Message = dto.Message.Trim(),
                Recommendation = dto.Recommendation?.Trim(),
                Status = ClinicalAlertStatus.Active
            };
            await _alertRepo.AddAsync(entity, cancellationToken);
            // The read-back includes Rule but not Patient, so PatientName in the returned DTO may
            // be null.
            return OperationResult<ClinicalAlertDto>.Success(MapAlertToDto(await _alertRepo.Query().Include(a => a.Rule).FirstOrDefaultAsync(a => a.Id == entity.Id, cancellationToken)!));
        }
        catch (Exception ex)
        {
            return OperationResult<ClinicalAlertDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Sets the status to Acknowledged whatever the current status is, and records the employee,
    /// the local time from DateTime.Now and trimmed notes. Null notes stay null.
    /// </summary>
    public async Task<OperationResult<ClinicalAlertDto>> AcknowledgeAlertAsync(Guid alertId, Guid employeeId, string? notes, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _alertRepo.Query().Include(a => a.Rule).FirstOrDefaultAsync(a => a.Id == alertId, cancellationToken);
            if (entity == null) return OperationResult<ClinicalAlertDto>.Failure("Alert not found");
            entity.Status = ClinicalAlertStatus.Acknowledged;
            entity.AcknowledgedByEmployeeId = employeeId;
            entity.AcknowledgedAt = DateTime.Now;
            entity.AcknowledgeNotes = notes?.Trim();
            await _alertRepo.UpdateAsync(entity, cancellationToken);
            return OperationResult<ClinicalAlertDto>.Success(MapAlertToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<ClinicalAlertDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Changes only Status. Any acknowledgement fields already set are left as they are.
    /// </summary>
    public async Task<OperationResult<ClinicalAlertDto>> DismissAlertAsync(Guid alertId, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _alertRepo.Query().Include(a => a.Rule).FirstOrDefaultAsync(a => a.Id == alertId, cancellationToken);
            if (entity == null) return OperationResult<ClinicalAlertDto>.Failure("Alert not found");
            entity.Status = ClinicalAlertStatus.Dismissed;
            await _alertRepo.UpdateAsync(entity, cancellationToken);
            return OperationResult<ClinicalAlertDto>.Success(MapAlertToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<ClinicalAlertDto>.Failure(ex.Message);
        }
    }

    // ================= CLINICAL EVALUATION =================
    public async Task<OperationResult<IEnumerable<ClinicalAlertDto>>> EvaluatePatientAsync(Guid patientId, Guid? examinationId, CancellationToken cancellationToken = default)
    {
        try
        {
            // Only active rules take part. Alerts from allergy rules are listed first, then alerts
            // from vital-sign rules, each group in rule priority order.
            var rules = await _ruleRepo.Query()
                .Where(r => r.IsActive)
                .OrderBy(r => r.Priority)
                .ToListAsync(cancellationToken);

            var alerts = new List<ClinicalAlert>();

            // Evaluate allergy rules
            var allergies = await _context.PatientAllergies
                .Include(a => a.Allergen)
                .Where(a => a.PatientId == patientId && a.IsActive)
                .ToListAsync(cancellationToken);

            foreach (var rule in rules.Where(r => r.RuleType == ClinicalRuleType.AllergyAlert))
            {
                // A rule fires when its Condition text contains the name of any active allergen,
                // ignoring case, as a plain substring. For example, Condition "Avoid penicillin"
                // matches allergen "Penicillin". Blank allergen names are skipped, and a rule adds
                // one alert however many allergies match.
                var match = allergies.Any(a =>
                    !string.IsNullOrWhiteSpace(a.Allergen?.Name) &&
                    rule.Condition.Contains(a.Allergen.Name, StringComparison.OrdinalIgnoreCase));
                if (match)
                {
                    alerts.Add(new ClinicalAlert
                    {
                        PatientId = patientId,
                        ExaminationId = examinationId,
                        RuleId = rule.Id,
                        AlertType = rule.RuleType.ToString(),
                        Severity = rule.Severity,
                        Title = rule.Name,
                        Message = rule.Message,
                        Recommendation = rule.Recommendation,
                        Status = ClinicalAlertStatus.Active
                    });
                }
            }

            // Evaluate vital sign rules from latest examination
            var latestExam = await _context.Examinations
                .Where(e => e.Booking != null && e.Booking.PatientId == patientId)
                .OrderByDescending(e => e.Date)
                .FirstOrDefaultAsync(cancellationToken);

            // If the patient has no examination linked through a booking, no vital-sign alerts are
            // produced. The latest examination is chosen by Date, while each alert records the
            // caller's examinationId, which can be null or point to a different examination.
            if (latestExam != null)
            {
                foreach (var rule in rules.Where(r => r.RuleType == ClinicalRuleType.AbnormalVitals))
                {
                    // The test does not use rule.Condition. Whenever VitalSignLimits.AnyAbnormal
                    // returns true for the six readings, every active AbnormalVitals rule adds its
                    // own alert.
                    if (VitalSignLimits.AnyAbnormal(latestExam.BloodPressureHigh, latestExam.BloodPressureLow, latestExam.HeartRate, latestExam.Temperature, latestExam.RespiratoryRate, latestExam.SpO2))
                    {
                        alerts.Add(new ClinicalAlert
                        {
                            PatientId = patientId,
                            ExaminationId = examinationId,
                            RuleId = rule.Id,
                            AlertType = rule.RuleType.ToString(),
                            Severity = rule.Severity,
                            Title = rule.Name,
                            Message = rule.Message,
                            Recommendation = rule.Recommendation,
                            Status = ClinicalAlertStatus.Active
                        });
                    }
                }
            }

            // Existing alerts are not checked, so running the evaluation twice adds the same
            // alerts again.
            foreach (var alert in alerts)
            {
                await _alertRepo.AddAsync(alert, cancellationToken);
            }

            // Maps the in-memory alerts just added. Rule and Patient were not loaded for them
            // here, so RuleName and PatientName depend on what the context has already populated.
            return OperationResult<IEnumerable<ClinicalAlertDto>>.Success(alerts.Select(MapAlertToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ClinicalAlertDto>>.Failure(ex.Message);
        }
    }

    // ================= MAPPING =================
    private static ClinicalRuleDto MapRuleToDto(ClinicalRule r) => new()
    {
        Id = r.Id,
        Name = r.Name,
        RuleType = r.RuleType.ToString(),
        Severity = r.Severity.ToString(),
        Specialty = r.Specialty,
        Condition = r.Condition,
        Message = r.Message,
        Recommendation = r.Recommendation,
        IsActive = r.IsActive,
        Priority = r.Priority,
        SuggestedDiagnosis = r.SuggestedDiagnosis,
        SuggestedIcdCode = r.SuggestedIcdCode
    };

    /// <summary>
    /// AlertType is already a string, so ToString returns it as is. AcknowledgedAt fills both
    /// AcknowledgedAt and AcknowledgedDate in the DTO.
    /// </summary>
    private static ClinicalAlertDto MapAlertToDto(ClinicalAlert a) => new()
    {
        Id = a.Id,
        PatientId = a.PatientId,
        PatientName = a.Patient?.Name,
        ExaminationId = a.ExaminationId,
        RuleName = a.Rule?.Name,
        AlertType = a.AlertType.ToString(),
        Severity = a.Severity.ToString(),
        Title = a.Title,
        Message = a.Message,
        Recommendation = a.Recommendation,
        Status = a.Status.ToString(),
        AcknowledgedAt = a.AcknowledgedAt,
        AcknowledgedDate = a.AcknowledgedAt,
        CreatedAt = a.CreatedAt
    };
}
