/*
 * A named chronic condition with an optional description.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ChronicDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
}
