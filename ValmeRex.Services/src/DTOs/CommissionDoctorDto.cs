/*
 * One doctor's commission totals for a report period, with an optional default percent and
 * per-payment lines.
 */
namespace ValmeRex.Services.DTOs;

public class CommissionDoctorDto
{
    public Guid EmployeeId { get; set; }
    public string Name { get; set; } = string.Empty;
    public decimal? DefaultPercent { get; set; }
    public decimal Collected { get; set; }
    public decimal LabFees { get; set; }
    public decimal Commission { get; set; }
    public List<CommissionLineDto> Lines { get; set; } = new();
}
