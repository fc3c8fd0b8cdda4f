namespace ValmeRex.Data.Models;

public class Invoice : BaseEntity
{
    public string InvoiceNumber { get; set; } = string.Empty;
    public Guid PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    /// <summary>
    /// The examination whose visit charge this invoice bills, if it was raised for one.
    /// </summary>
    public Guid? VisitChargeExaminationId { get; set; }
    public Guid? CareEpisodeId { get; set; }
    public Guid? PatientPackageId { get; set; }
    public Guid? BranchId { get; set; }
    public DateTime InvoiceDate { get; set; }
    public DateTime? DueDate { get; set; }

    public decimal Subtotal { get; set; }
    public decimal? DiscountPercentage { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal? TaxPercentage { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal TotalAmount { get; set; }
    public decimal PaidAmount { get; set; }
    /// <summary>
    /// TotalAmount less PaidAmount. It is stored so that queries can filter and sum on it.
    /// </summary>
    public decimal Balance
    {
        get => TotalAmount - PaidAmount;
        private set { }
    }

    public InvoiceStatus Status { get; set; }
    public string? Notes { get; set; }

    public virtual Patient Patient { get; set; } = null!;
    public virtual CareEpisode? CareEpisode { get; set; }
    public virtual PatientPackage? PatientPackage { get; set; }
    public virtual ICollection<InvoiceItem> Items { get; set; } = new List<InvoiceItem>();
    public virtual ICollection<Payment> Payments { get; set; } = new List<Payment>();
}
