/*
 * Holds one event in a patient's timeline: its date, type, title, description and the entity it
 * came from.
 */
namespace ValmeRex.Services.DTOs;

public class PatientTimelineEntryDto
{
    public DateTime Date { get; set; }
    /// <summary>
    /// Second name for Date; read-only.
    /// </summary>
    public DateTime EventDate => Date;
    public string? Description { get; set; }
    /// <summary>
    /// EntityId is nullable, so an entry may point at no entity even when EntityType is set.
    /// </summary>
    public Guid? EntityId { get; set; }
    public string EntityType { get; set; } = string.Empty;
    public string EventType { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
}
