/*
 * Defines clinical alerts as created and as returned. Priority is an enum, but Severity and Status
 * are free strings. The returned shape adds acknowledgement and resolution dates, the patient and
 * rule names, and CreatedAt.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ClinicalAlertCreateDto
{
    public Guid PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    public string AlertType { get; set; } = string.Empty;
    public ClinicalAlertPriority Priority { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public DateTime DueDate { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// The rule link is optional on create, and the returned shape carries the rule's name rather
    /// than its identifier.
    /// </summary>
    public Guid? RuleId { get; set; }
    /// <summary>
    /// Severity defaults to empty and is not tied to any enum here.
    /// </summary>
    public string Severity { get; set; } = string.Empty;
    public string? Message { get; set; }
    public string? Recommendation { get; set; }
}

public class ClinicalAlertDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public string AlertType { get; set; } = string.Empty;
    public ClinicalAlertPriority Priority { get; set; }
    public string Status { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public DateTime DueDate { get; set; }
    public DateTime? AcknowledgedDate { get; set; }
    public DateTime? ResolvedDate { get; set; }
    public string? Notes { get; set; }
    public Guid? ExaminationId { get; set; }
    public string? RuleName { get; set; }
    public string Severity { get; set; } = string.Empty;
    public string? Message { get; set; }
    public string? Recommendation { get; set; }
    /// <summary>
    /// This is separate from AcknowledgedDate. IsAcknowledged reads only AcknowledgedDate, so
    /// setting just this field leaves IsAcknowledged false.
    /// </summary>
    public DateTime? AcknowledgedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    public bool IsAcknowledged => AcknowledgedDate.HasValue;
}
