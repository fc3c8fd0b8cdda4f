/*
 * A priced service with a code, category, description, price and duration in minutes; IsActive has
 * no initializer, so it starts false.
 */
namespace ValmeRex.Data.Models
{
    public class MedicalService : BaseEntity
    {
        public string Name { get; set; } = string.Empty;
        public string? Code { get; set; }
        public string? Category { get; set; }
        public string? Description { get; set; }
        public decimal Price { get; set; }
        public int DurationMinutes { get; set; }
        public bool IsActive { get; set; }
    }
}
