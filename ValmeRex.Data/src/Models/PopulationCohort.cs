using System;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Population cohort for population health analytics
/// </summary>
public class PopulationCohort : NamedEntity
{
    [MaxLength(500)]
    public string? Description { get; set; }
    
    /// <summary>
    /// Cohort criteria (JSON) - e.g., { "ageMin": 40, "ageMax": 65, "diagnosis": ["E11"]}
    /// </summary>
    [MaxLength(4000)]
    public string? CriteriaJson { get; set; }
    
    /// <summary>
    /// A stored number; nothing in this class keeps it in step with the CohortMember rows.
    /// </summary>
    public int MemberCount { get; set; }
    
    /// <summary>
    /// Defaults to construction time in UTC.
    /// </summary>
    public DateTime CreatedDate { get; set; } = DateTime.UtcNow;
    
    public bool IsActive { get; set; } = true;
}
