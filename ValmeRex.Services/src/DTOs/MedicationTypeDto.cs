/*
 * Names a medication category by id, with an optional description.
 */
namespace ValmeRex.Services.DTOs;

public class MedicationTypeDto
{
    public string? Description { get; set; }
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
