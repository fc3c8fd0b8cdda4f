/*
 * A named group of orders, optionally tied to a specialty or condition, whose items are held in
 * Items.
 */
namespace ValmeRex.Data.Models
{
    public class OrderSet : BaseEntity
    {
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public string? Specialty { get; set; }
        public string? ConditionCode { get; set; }
        public string? ConditionName { get; set; }
        public bool IsActive { get; set; }

        public ICollection<OrderSetItem> Items { get; set; } = new List<OrderSetItem>();
    }
}
