/*
 * Shows a booking as the patient sees it: the date, an optional time, the service, the doctor's
 * name and a status as text.
 */
namespace ValmeRex.Services.DTOs;

public class PatientPortalBookingDto
{
    public DateTime Date { get; set; }
    public TimeSpan? Time { get; set; }
    public string? ServiceName { get; set; }
    public string DoctorName { get; set; } = string.Empty;
    public Guid Id { get; set; }
    public string Status { get; set; } = string.Empty;
}
