/*
 * Input for one prescription line; both medication references are nullable.
 */
namespace ValmeRex.Services.DTOs;

public class PrescriptionCreateDto
{
    public Guid? MedicationId { get; set; }
    public Guid? MedicationUsageId { get; set; }
    public int Duration { get; set; }
    public string? Notes { get; set; }
}
