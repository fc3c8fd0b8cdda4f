/*
 * One line of a shift handover: a categorized description, optionally tied to a patient, with a
 * priority and flags for whether action is needed and whether it is done.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Handover item detail
/// </summary>
public class HandoverItem : BaseEntity
{
    public Guid ShiftHandoverId { get; set; }
    
    [MaxLength(50)]
    public string Category { get; set; } = "General";
    
    [MaxLength(2000)]
    public string Description { get; set; } = string.Empty;
    
    public Guid? PatientId { get; set; }
    
    /// <summary>
    /// Priority: High, Medium, Low
    /// </summary>
    [MaxLength(10)]
    public string? Priority { get; set; }
    
    public bool IsActionRequired { get; set; }
    
    public bool IsCompleted { get; set; }

    /// <summary>
    /// A required parent whose key is ShiftHandoverId; null! only silences the nullable warning
    /// until the property is set.
    /// </summary>
    public virtual ShiftHandover ShiftHandover { get; set; } = null!;
    public virtual Patient? Patient { get; set; }
}
