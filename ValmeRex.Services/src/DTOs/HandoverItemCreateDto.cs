/*
 * Carries the input for one new handover item, tying it to a shift handover and optionally to a
 * patient.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class HandoverItemCreateDto
{
    public Guid ShiftHandoverId { get; set; }
    public Guid? PatientId { get; set; }
    public string Description { get; set; } = string.Empty;
    public HandoverPriority Priority { get; set; }
    public string? ActionRequired { get; set; }
    public string? PatientName { get; set; }
}
