/*
 * Tracks one procedure for a patient from scheduling through to outcome: a status, a scheduled
 * date with optional actual start and end times, the primary surgeon, room and anesthesia,
 * free-text notes for each operative phase, complications and follow-up. Assistants are kept as a
 * JSON string rather than a relation, so only the surgeon and room are navigable.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ValmeRex.Data.Models;

/// <summary>
/// Procedure tracking entity
/// </summary>
public class ProcedureRecord : BaseEntity
{
    public Guid PatientId { get; set; }
    
    public Guid? ExaminationId { get; set; }
    
    [MaxLength(100)]
    public string ProcedureName { get; set; } = string.Empty;
    
    [MaxLength(20)]
    public string? ProcedureCode { get; set; }
    
    public ProcedureStatus Status { get; set; }
    
    public DateTime ScheduledDate { get; set; }
    /// <summary>
    /// Actual times are nullable with no default, so a procedure that is only scheduled has
    /// neither; EstimatedDurationMinutes is the planned length beside them.
    /// </summary>
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    
    public Guid? PrimarySurgeonId { get; set; }
    
    /// <summary>
    /// The 2000-character limit covers the whole serialized array, not each ID.
    /// </summary>
    [MaxLength(2000)]
    public string? AssistantsJson { get; set; } // JSON array of assistant IDs
    
    public Guid? RoomId { get; set; }
    
    [MaxLength(2000)]
    public string? PreOpNotes { get; set; }
    
    [MaxLength(2000)]
    public string? IntraOpNotes { get; set; }
    
    [MaxLength(2000)]
    public string? PostOpNotes { get; set; }
    
    [MaxLength(1000)]
    public string? Complications { get; set; }
    
    [MaxLength(50)]
    public string? AnesthesiaType { get; set; }
    
    [MaxLength(500)]
    public string? AnesthesiaNotes { get; set; }

    /// <summary>
    /// Estimated procedure duration in minutes
    /// </summary>
    public int? EstimatedDurationMinutes { get; set; }

    /// <summary>
    /// Procedure outcome (Successful, Complications, Aborted)
    /// </summary>
    [MaxLength(50)]
    public string? Outcome { get; set; }

    /// <summary>
    /// Scheduled follow-up date
    /// </summary>
    public DateTime? FollowUpDate { get; set; }

    public virtual Patient? Patient { get; set; }
    public virtual Employee? PrimarySurgeon { get; set; }
    public virtual Room? Room { get; set; }
}
