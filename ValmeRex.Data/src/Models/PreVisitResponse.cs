/*
 * Holds one patient's answers to one pre-visit questionnaire as a JSON string, optionally tied to
 * a booking, with a flag and an employee key that record provider review.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Patient response to pre-visit questionnaire
/// </summary>
public class PreVisitResponse : BaseEntity
{
    public Guid QuestionnaireId { get; set; }
    
    public Guid PatientId { get; set; }
    
    public Guid? BookingId { get; set; }
    
    /// <summary>
    /// Responses in JSON format
    /// </summary>
    [MaxLength(8000)]
    public string? AnswersJson { get; set; }
    
    public DateTime SubmittedAt { get; set; } = DateTime.UtcNow;
    
    public bool IsReviewedByProvider { get; set; } = false;
    
    /// <summary>
    /// Kept beside IsReviewedByProvider, but this class does not link the two, so callers must keep
    /// them consistent.
    /// </summary>
    public Guid? ReviewedByEmployeeId { get; set; }

    public virtual PreVisitQuestionnaire Questionnaire { get; set; } = null!;
    public virtual Patient Patient { get; set; } = null!;
    public virtual Booking? Booking { get; set; }
}
