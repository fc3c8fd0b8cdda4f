/*
 * A clinician's name with an optional commission percentage.
 */
namespace ValmeRex.Services.DTOs;

public class CommissionClinicianDto
{
    public Guid EmployeeId { get; set; }
    public string Name { get; set; } = string.Empty;
    public decimal? CommissionPercent { get; set; }
}
