/*
 * One actor on a consent directive: an optional employee, an optional organization name, and a
 * required role name.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ConsentDirectiveActorDto
{
    public Guid Id { get; set; }
    public Guid ConsentDirectiveId { get; set; }
    public Guid? EmployeeId { get; set; }
    public string? EmployeeName { get; set; }
    public string? OrganizationName { get; set; }
    public string RoleName { get; set; } = string.Empty;
}
