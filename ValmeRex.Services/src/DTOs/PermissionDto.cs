/*
 * Describes one permission by its display Name and its Code, the Module it belongs to, and an
 * optional Description.
 */
namespace ValmeRex.Services.DTOs;

public class PermissionDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string Module { get; set; } = string.Empty;
    public string? Description { get; set; }
}
