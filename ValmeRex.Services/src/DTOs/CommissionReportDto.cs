/*
 * Commission results for a date range, grouped by doctor.
 */
namespace ValmeRex.Services.DTOs;

public class CommissionReportDto
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public List<CommissionDoctorDto> Doctors { get; set; } = new();
    public decimal UnassignedCollected { get; set; }
    /// <summary>
    /// Unassigned collections count toward the total collected but earn no commission.
    /// </summary>
    public decimal TotalCollected => Doctors.Sum(d => d.Collected) + UnassignedCollected;
    public decimal TotalCommission => Doctors.Sum(d => d.Commission);
}
