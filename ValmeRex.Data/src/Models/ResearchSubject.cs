using System;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Research subject (patient enrolled in research study)
/// </summary>
public class ResearchSubject : BaseEntity
{
    public Guid ResearchStudyId { get; set; }
    
    public Guid PatientId { get; set; }
    
    /// <summary>
    /// Human-readable subject number (e.g., S-0001)
    /// </summary>
    [MaxLength(50)]
    public string? SubjectNumber { get; set; }
    
    /// <summary>
    /// No default, so new subjects take the enum's zero member.
    /// </summary>
    public ResearchSubjectStatus Status { get; set; }
    
    [MaxLength(50)]
    public string? StudyArm { get; set; } // e.g., "Treatment A", "Control"
    
    /// <summary>
    /// Consent, enrollment and withdrawal dates are each optional and set on their own; nothing
    /// here orders them.
    /// </summary>
    public DateTime? ConsentDate { get; set; }
    
    public DateTime? EnrolledDate { get; set; }
    
    public DateTime? WithdrawnDate { get; set; }
    
    [MaxLength(1000)]
    public string? WithdrawalReason { get; set; }
    
    [MaxLength(2000)]
    public string? Notes { get; set; }

    public virtual ResearchStudy ResearchStudy { get; set; } = null!;
    public virtual Patient Patient { get; set; } = null!;
}
