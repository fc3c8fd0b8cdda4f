namespace ValmeRex.Reporting.Internal;

/// <summary>
/// Header row of the invoice report: numbers, patient and the totals as the billing service gives them.
/// </summary>
internal class InvoiceRenderRow
{
    public string InvoiceNumber { get; set; } = string.Empty;
    public DateTime InvoiceDate { get; set; }
    public DateTime? DueDate { get; set; }
    public string? PatientName { get; set; }
    public string? PatientCode { get; set; }
    public decimal Subtotal { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal TotalAmount { get; set; }
    public decimal PaidAmount { get; set; }
    public decimal Balance { get; set; }
    public string StatusText { get; set; } = string.Empty;
    public string? Notes { get; set; }
}
