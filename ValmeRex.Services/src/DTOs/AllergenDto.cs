/*
 * A named allergen with its category; only the description may be null.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class AllergenDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string? Description { get; set; }
}
