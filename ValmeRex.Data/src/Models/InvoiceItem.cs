namespace ValmeRex.Data.Models;

public class InvoiceItem : BaseEntity
{
    public Guid InvoiceId { get; set; }
    public Guid? MedicalServiceId { get; set; }
    public string Description { get; set; } = string.Empty;
    public int Quantity { get; set; } = 1;
    public decimal UnitPrice { get; set; }
    /// <summary>
    /// A fixed amount taken off this line.
    /// </summary>
    public decimal DiscountAmount { get; set; }
    /// <summary>
    /// Quantity times UnitPrice less DiscountAmount. It is stored so that queries can sum it.
    /// </summary>
    public decimal LineTotal
    {
        get => Quantity * UnitPrice - DiscountAmount;
        private set { }
    }
    public int? ToothNumber { get; set; }
    public string? ToothSurface { get; set; }
    public CodingSystem? ItemCodingSystem { get; set; }
    public string? ProcedureCode { get; set; }
    public Guid? ProviderEmployeeId { get; set; }
    /// <summary>
    /// The visit order this line bills, if any.
    /// </summary>
    public Guid? VisitOrderId { get; set; }

    public virtual Invoice? Invoice { get; set; }
    public virtual MedicalService? MedicalService { get; set; }
}
