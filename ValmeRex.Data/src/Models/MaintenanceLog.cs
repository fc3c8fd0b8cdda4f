/*
 * One maintenance entry for a piece of medical equipment: its type, date and performer, with
 * optional description, cost and next due date.
 */
namespace ValmeRex.Data.Models
{
    public class MaintenanceLog : BaseEntity
    {
        public Guid MedicalEquipmentId { get; set; }
        public string MaintenanceType { get; set; } = string.Empty;
        public DateTime MaintenanceDate { get; set; }
        public string? Description { get; set; }
        public string PerformedBy { get; set; } = string.Empty;
        public decimal? Cost { get; set; }
        public DateTime? NextDueDate { get; set; }

        /// <summary>
        /// The null! initializer leaves this null until it is set or loaded.
        /// </summary>
        public MedicalEquipment MedicalEquipment { get; set; } = null!;
    }
}
