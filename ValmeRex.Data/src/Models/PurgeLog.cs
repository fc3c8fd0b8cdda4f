/*
 * One run of a retention action over an entity type, recording how many records it affected, when,
 * by whom and whether it succeeded.
 */
namespace ValmeRex.Data.Models
{
    public class PurgeLog : BaseEntity
    {
        public Guid? PolicyId { get; set; }
        public string EntityType { get; set; } = string.Empty;
        public RetentionAction Action { get; set; }
        public int RecordsAffected { get; set; }
        public DateTime ExecutedAt { get; set; }
        public Guid? ExecutedByUserId { get; set; }
        public bool IsSuccessful { get; set; }
        public string? Details { get; set; }
        public string? ErrorMessage { get; set; }

        public RetentionPolicy? Policy { get; set; }
    }
}
