/*
 * A questionnaire definition whose questions are stored as JSON text, with optional scoring
 * instructions. IsActive starts false on a new instance.
 */
namespace ValmeRex.Data.Models
{
    public class ProInstrument : BaseEntity
    {
        public string Name { get; set; } = string.Empty;
        public string Code { get; set; } = string.Empty;
        public string? Category { get; set; }
        public string? Description { get; set; }
        public string QuestionsJson { get; set; } = string.Empty;
        public string? ScoringInstructions { get; set; }
        public bool IsActive { get; set; }
    }
}
