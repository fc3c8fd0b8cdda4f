/*
 * One purchase order line as read back. Ordered and received quantities are kept apart, and
 * LineTotal is a stored value that is not computed here from quantity and price.
 */
namespace ValmeRex.Services.DTOs;

public class PurchaseOrderLineDto
{
    public Guid Id { get; set; }
    public string ItemCode { get; set; } = string.Empty;
    public string ItemName { get; set; } = string.Empty;
    public decimal LineTotal { get; set; }
    public int QuantityOrdered { get; set; }
    public int QuantityReceived { get; set; }
    public decimal UnitPrice { get; set; }
}
