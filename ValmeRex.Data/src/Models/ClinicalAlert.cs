/*
 * A patient alert with a priority, status and due date, optionally raised by a clinical rule,
 * holding a message, context JSON, a recommendation and acknowledgement details.
 */
namespace ValmeRex.Data.Models;

public class ClinicalAlert : BaseEntity
{
    public string? Notes { get; set; }
    public DateTime? SnoozedUntil { get; set; }
    public Guid PatientId { get; set; }
    public Patient Patient { get; set; } = null!;
    public string AlertType { get; set; } = string.Empty;
    public ClinicalAlertPriority Priority { get; set; }
    public ClinicalAlertStatus Status { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public DateTime DueDate { get; set; }
    /// <summary>
    /// AcknowledgedDate and AcknowledgedAt are separate properties, and this class keeps them
    /// independent.
    /// </summary>
    public DateTime? AcknowledgedDate { get; set; }
    public DateTime? ResolvedDate { get; set; }
    public Guid? ExaminationId { get; set; }
    /// <summary>
    /// Rule and RuleId are both nullable, so an alert can exist without a rule.
    /// </summary>
    public ClinicalRule? Rule { get; set; }
    public Guid? RuleId { get; set; }
    public ClinicalRuleSeverity Severity { get; set; }
    /// <summary>
    /// A non-null string defaulting to empty, unlike the nullable Description.
    /// </summary>
    public string Message { get; set; } = string.Empty;
    public string? ContextJson { get; set; }
    public string? Recommendation { get; set; }
    public DateTime? AcknowledgedAt { get; set; }
    public Guid? AcknowledgedByEmployeeId { get; set; }
    public string? AcknowledgeNotes { get; set; }
}
