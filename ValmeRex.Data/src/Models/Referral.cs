/*
 * Records a referral of a patient in either direction: an internal referring doctor, or an
 * external doctor, clinic and contact for the other side, plus reason, specialty, diagnosis,
 * priority, status, appointment and feedback. It can be tied back to the examination that produced
 * it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ValmeRex.Data.Models;

/// <summary>
/// Referral for specialist care
/// </summary>
public class Referral : BaseEntity
{
    public Guid PatientId { get; set; }
    
    public Guid? ReferringDoctorId { get; set; }
    
    /// <summary>
    /// Incoming = from external practitioner TO our clinic
    /// Outgoing = from our clinic TO external provider
    /// </summary>
    public ReferralDirection Direction { get; set; }
    
    [MaxLength(200)]
    public string? ExternalDoctorName { get; set; }
    
    [MaxLength(200)]
    public string? ExternalClinicName { get; set; }
    
    [MaxLength(50)]
    public string? ExternalContact { get; set; }
    
    /// <summary>
    /// Defaults to empty, and with a 20-character cap any generated number must fit that length.
    /// </summary>
    [MaxLength(20)]
    public string ReferralNumber { get; set; } = string.Empty;
    
    /// <summary>
    /// Defaults to local time (DateTime.Now) at construction, not UTC.
    /// </summary>
    public DateTime ReferralDate { get; set; } = DateTime.Now;
    public DateTime? ExpiryDate { get; set; }
    
    [MaxLength(2000)]
    public string Reason { get; set; } = string.Empty;
    
    [MaxLength(500)]
    public string? Specialty { get; set; }
    
    [MaxLength(2000)]
    public string? ClinicalNotes { get; set; }
    
    [MaxLength(500)]
    public string? Diagnosis { get; set; }
    
    public ReferralPriority Priority { get; set; }
    
    public ReferralStatus Status { get; set; }
    
    public DateTime? AppointmentDate { get; set; }
    
    [MaxLength(2000)]
    public string? Feedback { get; set; }
    /// <summary>
    /// Pairs with Feedback; both are nullable and set independently here.
    /// </summary>
    public DateTime? FeedbackDate { get; set; }
    
    public Guid? ExaminationId { get; set; }

    public virtual Patient Patient { get; set; } = null!;
    public virtual Employee? ReferringDoctor { get; set; }
    public virtual Examination? Examination { get; set; }
}
