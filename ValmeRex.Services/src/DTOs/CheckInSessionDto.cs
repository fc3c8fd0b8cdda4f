/*
 * Tracks one patient check-in from arrival through being called to completion, with an optional
 * booking link and queue position. Four flags record whether consent, insurance, demographics and
 * the questionnaire were handled.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CheckInSessionDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? BookingId { get; set; }
    public CheckInStatus Status { get; set; }
    public string? CheckInCode { get; set; }
    public DateTime CheckInTime { get; set; }
    public DateTime? CalledTime { get; set; }
    public DateTime? CompletedTime { get; set; }
    public int? QueuePosition { get; set; }
    public bool ConsentVerified { get; set; }
    public bool InsuranceVerified { get; set; }
    public bool DemographicsConfirmed { get; set; }
    public bool QuestionnaireCompleted { get; set; }
    public string? Notes { get; set; }
}
