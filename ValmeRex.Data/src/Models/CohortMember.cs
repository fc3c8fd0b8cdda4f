/*
 * Joins one patient to one population cohort through two GUID keys, and records when the patient
 * enrolled, when they exited and whether the membership is active.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ValmeRex.Data.Models;

/// <summary>
/// Member of a population cohort
/// </summary>
public class CohortMember : BaseEntity
{
    public Guid PopulationCohortId { get; set; }
    
    public Guid PatientId { get; set; }
    
    /// <summary>
    /// Each new instance takes the UTC clock at construction.
    /// </summary>
    public DateTime EnrolledDate { get; set; } = DateTime.UtcNow;
    
    public DateTime? ExitedDate { get; set; }
    
    public bool IsActive { get; set; } = true;

    public virtual PopulationCohort? PopulationCohort { get; set; }
    public virtual Patient? Patient { get; set; }
}
