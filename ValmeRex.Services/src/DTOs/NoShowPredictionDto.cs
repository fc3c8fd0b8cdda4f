/*
 * Gives the predicted chance that a patient misses an appointment. It includes the risk level, the
 * factors behind it and a suggested action, and both the booking and the time are optional.
 */
namespace ValmeRex.Services.DTOs;

public class NoShowPredictionDto
{
    public DateTime? AppointmentTime { get; set; }
    public Guid? BookingId { get; set; }
    public decimal NoShowProbability { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public string? PatientPhone { get; set; }
    public string Recommendation { get; set; } = string.Empty;
    public List<string> RiskFactors { get; set; } = new();
    public string RiskLevel { get; set; } = string.Empty;
}
