/*
 * A named workflow with a trigger event, JSON conditions and actions, an active flag and an
 * optional delay in minutes.
 */
namespace ValmeRex.Data.Models;

public class AutomatedWorkflow : NamedEntity
{
    public string? Description { get; set; }
    public string? TriggerEvent { get; set; }
    public string? ActionsJson { get; set; }
    public string? ConditionsJson { get; set; }
    public bool IsActive { get; set; }
    public int? DelayMinutes { get; set; }
}
