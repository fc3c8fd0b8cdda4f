namespace ValmeRex.Services.DTOs;

/// <summary>
/// An examination in the period with no invoice yet, or with visit orders not yet billed.
/// </summary>
public class UnbilledVisitDto
{
    public Guid ExaminationId { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public string? PatientCode { get; set; }
    public DateTime VisitDate { get; set; }
    public int BookingNumber { get; set; }
    public Guid? DoctorEmployeeId { get; set; }
    public string? DoctorName { get; set; }
    public bool IsBilled { get; set; }
    public int UnbilledOrderCount { get; set; }
}
