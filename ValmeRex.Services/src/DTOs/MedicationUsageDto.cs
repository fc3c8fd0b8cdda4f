/*
 * Holds a usage entry with a code, a name and optional instructions, referenced by id.
 */
namespace ValmeRex.Services.DTOs;

public class MedicationUsageDto
{
    public string Code { get; set; } = string.Empty;
    public Guid Id { get; set; }
    public string? Instructions { get; set; }
    public string Name { get; set; } = string.Empty;
}
