namespace ValmeRex.Reporting.Internal;

/// <summary>
/// One line of the treatment plan; Tooth holds the tooth number and surfaces.
/// </summary>
internal class TreatmentPlanLineRow
{
    public int Phase { get; set; }
    public string? Option { get; set; }
    public string Tooth { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public decimal Price { get; set; }
    public decimal Discount { get; set; }
    public decimal Total { get; set; }
}
