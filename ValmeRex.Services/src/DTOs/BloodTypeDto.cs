/*
 * A blood type as an id and a name, with the name defaulting to an empty string.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class BloodTypeDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
