/*
 * One line of an order set, with category, optional code, description, default instructions and
 * priority, an optional flag and a sort position.
 */
namespace ValmeRex.Data.Models
{
    public class OrderSetItem : BaseEntity
    {
        public Guid OrderSetId { get; set; }
        public ServiceOrderCategory Category { get; set; }
        public string? OrderCode { get; set; }
        public string Description { get; set; } = string.Empty;
        public string? DefaultInstructions { get; set; }
        public string? DefaultPriority { get; set; }
        public bool IsOptional { get; set; }
        public int SortOrder { get; set; }

        public OrderSet OrderSet { get; set; } = null!;
    }
}
