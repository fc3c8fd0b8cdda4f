/*
 * A minimal id, name and description record for lookup sync.
 */
namespace ValmeRex.Services.DTOs;

public class LookupSyncDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
}
