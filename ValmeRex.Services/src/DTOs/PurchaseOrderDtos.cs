/*
 * Purchase orders in read and input shapes. The input lists PurchaseOrderLineCreateDto items with
 * only quantity and price. The read shape returns PurchaseOrderLineDto rows plus the order number,
 * status, approver and TotalAmount, none of which a caller sends.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class PurchaseOrderDto
{
    public string ApprovedBy { get; set; } = string.Empty;
    public DateTime? ExpectedDeliveryDate { get; set; }
    public Guid Id { get; set; }
    public List<PurchaseOrderLineDto> Lines { get; set; } = new();
    public DateTime OrderDate { get; set; }
    public string OrderNumber { get; set; } = string.Empty;
    public PurchaseOrderStatus Status { get; set; }
    /// <summary>
    /// Computed from Status on each read.
    /// </summary>
    public string StatusName => Status.ToString();
    public string SupplierName { get; set; } = string.Empty;
    public decimal TotalAmount { get; set; }
}

public class PurchaseOrderCreateUpdateDto
{
    public DateTime? ExpectedDeliveryDate { get; set; }
    public Guid? Id { get; set; }
    /// <summary>
    /// Starts as an empty list, so an order with no lines carries an empty collection.
    /// </summary>
    public List<PurchaseOrderLineCreateDto> Lines { get; set; } = new();
    public string? Notes { get; set; }
    public DateTime OrderDate { get; set; }
    public string SupplierName { get; set; } = string.Empty;
}

public class PurchaseOrderLineCreateDto
{
    public string? ItemCode { get; set; }
    public string ItemName { get; set; } = string.Empty;
    public int QuantityOrdered { get; set; }
    /// <summary>
    /// No line total is sent; this type has nothing that computes one.
    /// </summary>
    public decimal UnitPrice { get; set; }
}
