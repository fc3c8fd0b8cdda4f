/*
 * One entry on a patient's timeline with type, title, date and an optional reference to the source
 * entity by type name and id.
 */
namespace ValmeRex.Data.Models
{
    public class PatientTimelineEvent : BaseEntity
    {
        public Guid PatientId { get; set; }
        public string EventType { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string? Description { get; set; }
        public DateTime EventDate { get; set; }
        public string? SourceEntityType { get; set; }
        public Guid? SourceEntityId { get; set; }
    }
}
