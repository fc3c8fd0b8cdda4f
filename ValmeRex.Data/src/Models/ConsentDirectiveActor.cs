/*
 * Links one actor to a ConsentDirective by role name, with an optional employee and organization
 * name.
 */
namespace ValmeRex.Data.Models;

public class ConsentDirectiveActor : BaseEntity
{
    public Guid ConsentDirectiveId { get; set; }
    public ConsentDirective ConsentDirective { get; set; } = null!;
    /// <summary>
    /// EmployeeId is nullable, so an actor can be named by role and organization alone.
    /// </summary>
    public Guid? EmployeeId { get; set; }
    public Employee? Employee { get; set; }
    public string RoleName { get; set; } = string.Empty;
    public string? OrganizationName { get; set; }
}
