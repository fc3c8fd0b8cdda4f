/*
 * Pairs a gender's id with its display name.
 */
namespace ValmeRex.Services.DTOs;

public class GenderDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
