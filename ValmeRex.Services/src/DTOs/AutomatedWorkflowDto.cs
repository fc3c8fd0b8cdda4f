/*
 * A workflow definition whose actions and conditions travel as unparsed JSON strings. DelayMinutes
 * is nullable and IsActive defaults to false.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class AutomatedWorkflowDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? TriggerEvent { get; set; }
    public string? ActionsJson { get; set; }
    public string? ConditionsJson { get; set; }
    public bool IsActive { get; set; }
    public int? DelayMinutes { get; set; }
}
