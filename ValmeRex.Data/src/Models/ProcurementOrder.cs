/*
 * A supplier order with a status, approval details, a stored total and its lines.
 */
namespace ValmeRex.Data.Models
{
    public class ProcurementOrder : BaseEntity
    {
        public string OrderNumber { get; set; } = string.Empty;
        public string SupplierName { get; set; } = string.Empty;
        public DateTime OrderDate { get; set; }
        public DateTime? ExpectedDeliveryDate { get; set; }
        public PurchaseOrderStatus Status { get; set; }
        /// <summary>
        /// TotalAmount is a stored field, and nothing here keeps it equal to the sum of the lines'
        /// LineTotal values.
        /// </summary>
        public decimal TotalAmount { get; set; }
        public string? ApprovedBy { get; set; }
        public DateTime? ApprovedDate { get; set; }
        public string? Notes { get; set; }

        public ICollection<ProcurementOrderLine> Lines { get; set; } = new List<ProcurementOrderLine>();
    }
}
