/*
 * Describes a research study through its identifiers, sponsor, dates, enrollment target, status,
 * approval number, phase, criteria and a long protocol text, with an optional principal
 * investigator and the enrolled subjects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Research study / protocol
/// </summary>
public class ResearchStudy : NamedEntity
{
    /// <summary>
    /// Unlike StudyIdentifier below, this field is nullable, while StudyIdentifier defaults to
    /// empty.
    /// </summary>
    [MaxLength(50)]
    public string? ProtocolNumber { get; set; }
    
    /// <summary>
    /// Unique identifier string for the study
    /// </summary>
    [MaxLength(50)]
    public string StudyIdentifier { get; set; } = string.Empty;
    
    [MaxLength(2000)]
    public string? Description { get; set; }
    
    public Guid? PrincipalInvestigatorId { get; set; }
    
    [MaxLength(200)]
    public string? SponsorName { get; set; }
    
    public DateTime? StartDate { get; set; }
    /// <summary>
    /// Both dates are optional, and no ordering between them is enforced here.
    /// </summary>
    public DateTime? EndDate { get; set; }
    
    public int? TargetEnrollment { get; set; }
    /// <summary>
    /// New studies start as Active, not at the enum's zero value, unless it is set otherwise.
    /// </summary>
    public ResearchStudyStatus Status { get; set; } = ResearchStudyStatus.Active;
    
    [MaxLength(500)]
    public string? IrbApprovalNumber { get; set; }
    
    [MaxLength(500)]
    public string? Phase { get; set; }
    
    [MaxLength(1000)]
    public string? InclusionCriteria { get; set; }
    
    [MaxLength(1000)]
    public string? ExclusionCriteria { get; set; }
    
    [MaxLength(50)]
    public string? Category { get; set; }
    
    /// <summary>
    /// Study protocol document or structured description
    /// </summary>
    [MaxLength(20000)]
    public string? Protocol { get; set; }
    
    [MaxLength(1000)]
    public string? EligibilityCriteria { get; set; }
    
    [MaxLength(2000)]
    public string? Notes { get; set; }

    public virtual Employee? PrincipalInvestigator { get; set; }
    /// <summary>
    /// Starts as an empty list, so callers can add subjects without a null check.
    /// </summary>
    public virtual ICollection<ResearchSubject> Subjects { get; set; } = new List<ResearchSubject>();
}
