/*
 * A named permission, identified by Code and grouped by Module, which roles receive through
 * RolePermission rows.
 */
namespace ValmeRex.Data.Models
{
    public class Permission : BaseEntity
    {
        public string Code { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Module { get; set; } = string.Empty;
        public string? Description { get; set; }
    }
}
