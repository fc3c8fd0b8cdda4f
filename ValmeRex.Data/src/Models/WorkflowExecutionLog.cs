/*
 * One run of an automated workflow for a patient, recording what triggered it, when it ran,
 * whether it succeeded, and the actions taken as JSON.
 */
namespace ValmeRex.Data.Models;

public class WorkflowExecutionLog : BaseEntity
{
    public Guid WorkflowId { get; set; }
    public virtual AutomatedWorkflow Workflow { get; set; } = null!;
    public Guid PatientId { get; set; }
    public Guid? TriggeredByEntityId { get; set; }
    public string? TriggeredByEntityType { get; set; }
    public DateTime ExecutedAt { get; set; }
    public bool Success { get; set; }
    public string? ResultMessage { get; set; }
    public string? ActionsTakenJson { get; set; }
}
