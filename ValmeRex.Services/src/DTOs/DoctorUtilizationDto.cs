/*
 * Reports one employee's available and booked slots, a utilization rate, and the average
 * consultation time as a TimeSpan.
 */
namespace ValmeRex.Services.DTOs;

public class DoctorUtilizationDto
{
    public Guid EmployeeId { get; set; }
    public string EmployeeName { get; set; } = string.Empty;
    public int AvailableSlots { get; set; }
    public int BookedSlots { get; set; }
    public decimal UtilizationRate { get; set; }
    public TimeSpan AvgConsultationTime { get; set; }
}
