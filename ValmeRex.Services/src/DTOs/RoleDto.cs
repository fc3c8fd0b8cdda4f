/*
 * Describes a role with the number of users holding it and the permission codes it grants.
 * Permissions starts as an empty list, so it is never null on a new instance.
 */
namespace ValmeRex.Services.DTOs;

public class RoleDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public bool IsSystem { get; set; }
    public int UserCount { get; set; }
    /// <summary>Permission codes granted by the role.</summary>
    public List<string> Permissions { get; set; } = new();
}
