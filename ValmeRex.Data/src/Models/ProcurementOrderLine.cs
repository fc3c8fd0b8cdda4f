/*
 * One item line of a procurement order, tracking quantity ordered against quantity received, plus
 * its unit price and line total.
 */
namespace ValmeRex.Data.Models
{
    public class ProcurementOrderLine : BaseEntity
    {
        public Guid ProcurementOrderId { get; set; }
        public string? ItemCode { get; set; }
        public string ItemName { get; set; } = string.Empty;
        public int QuantityOrdered { get; set; }
        public int QuantityReceived { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal LineTotal { get; set; }
    }
}
