/*
 * Logs one application of an order set to a patient: who ran it, when, and how many orders it
 * generated.
 */
namespace ValmeRex.Data.Models
{
    public class OrderSetExecution : BaseEntity
    {
        public Guid OrderSetId { get; set; }
        public Guid PatientId { get; set; }
        public Guid ExecutedByEmployeeId { get; set; }
        public DateTime ExecutedDate { get; set; }
        public int OrdersGenerated { get; set; }
        public string? Notes { get; set; }
    }
}
