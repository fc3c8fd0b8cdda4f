/*
 * Shapes for billing: a full invoice with its items and payments, a lighter summary for lists, and
 * create shapes for an invoice and its items. Both invoice read shapes derive Balance from the
 * total and paid amounts on every read. The create shapes carry no totals or paid amount, only the
 * inputs: items, a discount amount and optional discount and tax percentages. Items can reference
 * a medical service, a tooth and surface, a procedure code, a provider employee and a visit order.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class InvoiceDto
{
    public Guid Id { get; set; }
    public string InvoiceNumber { get; set; } = string.Empty;
    public Guid PatientId { get; set; }
    public Guid? BranchId { get; set; }
    public string? PatientName { get; set; }
    public string? PatientCode { get; set; }
    public Guid? ExaminationId { get; set; }
    public DateTime InvoiceDate { get; set; }
    public DateTime? DueDate { get; set; }
    public decimal Subtotal { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal? DiscountPercentage { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal? TaxPercentage { get; set; }
    public decimal TotalAmount { get; set; }
    public decimal PaidAmount { get; set; }
    public InvoiceStatus Status { get; set; }
    public string? Notes { get; set; }
    public Guid? CareEpisodeId { get; set; }
    public string? CareEpisodeName { get; set; }
    public Guid? PatientPackageId { get; set; }
    public string? PatientPackageName { get; set; }
    public List<InvoiceItemDto> Items { get; set; } = new();
    public List<PaymentDto> Payments { get; set; } = new();
    /// <summary>
    /// Example: a total of 150 and paid 100 give 50; paid 170 gives -20, so an overpayment shows as
    /// a negative balance.
    /// </summary>
    public decimal Balance => TotalAmount - PaidAmount;
}

public class InvoiceSummaryDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public Guid? BranchId { get; set; }
    public string InvoiceNumber { get; set; } = string.Empty;
    /// <summary>
    /// Non-null here and defaulting to empty, while the full invoice's PatientName is nullable.
    /// </summary>
    public string PatientName { get; set; } = string.Empty;
    public DateTime InvoiceDate { get; set; }
    public decimal TotalAmount { get; set; }
    public decimal PaidAmount { get; set; }
    public InvoiceStatus Status { get; set; }
    public string StatusName => Status.ToString();
    public decimal Balance => TotalAmount - PaidAmount;
}

public class InvoiceCreateDto
{
    public Guid PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    /// <summary>
    /// Starts empty; nothing in this type requires at least one item.
    /// </summary>
    public List<InvoiceItemCreateDto> Items { get; set; } = new();
    public Guid? BranchId { get; set; }
    public DateTime? DueDate { get; set; }
    public decimal? DiscountPercentage { get; set; }
    /// <summary>
    /// Both a fixed amount and an optional percentage are accepted; this type does not say which
    /// wins when both are set.
    /// </summary>
    public decimal DiscountAmount { get; set; }
    public decimal? TaxPercentage { get; set; }
    public string? Notes { get; set; }
    public Guid? CareEpisodeId { get; set; }
    public Guid? PatientPackageId { get; set; }
}

public class InvoiceItemDto
{
    public Guid Id { get; set; }
    public Guid? MedicalServiceId { get; set; }
    public string? ServiceName { get; set; }
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// An int count paired with a decimal UnitPrice and DiscountAmount; the item holds no line
    /// total.
    /// </summary>
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal DiscountAmount { get; set; }
    public int? ToothNumber { get; set; }
    public string? ToothSurface { get; set; }
    /// <summary>
    /// A nullable int, not an enum, so its values carry no names in this type.
    /// </summary>
    public int? ItemCodingSystem { get; set; }
    public string? ProcedureCode { get; set; }
    public Guid? ProviderEmployeeId { get; set; }
    public Guid? VisitOrderId { get; set; }
}

public class InvoiceItemCreateDto
{
    public Guid? Id { get; set; }
    public Guid? MedicalServiceId { get; set; }
    public string Description { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public int? ToothNumber { get; set; }
    public string? ToothSurface { get; set; }
    public string? ProcedureCode { get; set; }
    public Guid? ProviderEmployeeId { get; set; }
    public Guid? VisitOrderId { get; set; }
    public decimal DiscountAmount { get; set; }
    public int? ItemCodingSystem { get; set; }
}
