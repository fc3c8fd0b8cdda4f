/*
 * Represents an order for a clinical service for a patient, placed by one employee and optionally
 * performed by another, with category, number, code, description, status, priority, reason and
 * result. Two unmapped properties, OrderDate and Notes, read and write the stored OrderedDate and
 * ClinicalNotes, so UI code and persistence share one value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ValmeRex.Data.Models;

/// <summary>
/// Service order for clinical services (lab, imaging, procedure, medication)
/// </summary>
public class ServiceOrder : BaseEntity
{
    public Guid PatientId { get; set; }
    
    public Guid? EncounterId { get; set; }
    
    public Guid RequestedByEmployeeId { get; set; }
    
    public Guid? PerformerEmployeeId { get; set; }
    
    public ServiceOrderCategory Category { get; set; }
    
    [MaxLength(30)]
    public string OrderNumber { get; set; } = string.Empty;
    
    [MaxLength(20)]
    public string? OrderCode { get; set; }
    
    [MaxLength(500)]
    public string OrderDescription { get; set; } = string.Empty;
    
    /// <summary>
    /// Defaults to the UTC time at construction.
    /// </summary>
    public DateTime OrderedDate { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// UI-facing alias for OrderedDate (maps through)
    /// </summary>
    [NotMapped]
    public DateTime OrderDate
    {
        // Writing here replaces OrderedDate directly, so there is no second value that could drift
        // from it.
        get => OrderedDate;
        set => OrderedDate = value;
    }
    public DateTime? ScheduledDate { get; set; }
    public DateTime? CompletedDate { get; set; }
    
    public ServiceOrderStatus Status { get; set; }
    
    public ServiceOrderPriority Priority { get; set; }
    
    [MaxLength(20)]
    public string? ReasonCode { get; set; }
    
    [MaxLength(200)]
    public string? ReasonDescription { get; set; }
    
    [MaxLength(2000)]
    public string? ClinicalNotes { get; set; }

    /// <summary>
    /// UI-facing alias for ClinicalNotes
    /// </summary>
    [NotMapped]
    public string? Notes
    {
        // The 2000-character limit is declared only on ClinicalNotes, so text set through Notes is
        // bounded by that attribute.
        get => ClinicalNotes;
        set => ClinicalNotes = value;
    }
    
    [MaxLength(2000)]
    public string? ResultSummary { get; set; }

    public virtual Patient Patient { get; set; } = null!;
    public virtual Employee RequestedByEmployee { get; set; } = null!;
    public virtual Employee? PerformerEmployee { get; set; }
}
