/*
 * Severity, rule type, status and priority values for clinical rules, clinical alerts and CDS
 * alerts.
 */
namespace ValmeRex.Data.Models;

/// <summary>
/// ClinicalRuleSeverity repeats these four members with the same numbers, 0 to 3, while
/// CdsAlertSeverity stops at Critical (2).
/// </summary>
public enum AlertSeverity { Info, Warning, Critical, Blocking }
public enum ClinicalRuleType { DrugInteraction, AllergyAlert, AbnormalVitals, DuplicateOrder, AgeBasedGuideline, PreventiveCareReminder, LabFollowUp, Contraindication, DiagnosisSuggestion, Custom = 99 }
public enum ClinicalRuleSeverity { Info, Warning, Critical, Blocking }
/// <summary>
/// Matches ClinicalRuleType through Contraindication (7) but has no DiagnosisSuggestion, so Custom
/// is 99 in both.
/// </summary>
public enum ClinicalAlertType { DrugInteraction, AllergyAlert, AbnormalVitals, DuplicateOrder, AgeBasedGuideline, PreventiveCareReminder, LabFollowUp, Contraindication, Custom = 99 }
public enum ClinicalAlertStatus { Active, Acknowledged, Dismissed, Resolved }
public enum ClinicalAlertPriority { Low, Medium, High, Urgent }
public enum CdsAlertSeverity { Info, Warning, Critical }
public enum CdsAlertStatus { Active, Acknowledged, Dismissed, Overridden }
