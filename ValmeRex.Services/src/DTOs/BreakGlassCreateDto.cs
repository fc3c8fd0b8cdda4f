/*
 * Input for a break-glass request: the patient, a reason and an optional justification.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class BreakGlassCreateDto
{
    public Guid PatientId { get; set; }
    public BreakGlassReason Reason { get; set; }
    public string? Justification { get; set; }
}
