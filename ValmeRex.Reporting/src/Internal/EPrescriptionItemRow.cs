/*
 * Settable row the e-prescription report binds once per medication line; its strings start empty
 * rather than null, while Refills and Instructions may stay null.
 */
namespace ValmeRex.Reporting.Internal;

/// <summary>
/// One medication line of the e-prescription report.
/// </summary>
internal class EPrescriptionItemRow
{
    public string MedicationName { get; set; } = string.Empty;
    public string Dosage { get; set; } = string.Empty;
    public string Frequency { get; set; } = string.Empty;
    public int DurationDays { get; set; }
    public int Quantity { get; set; }
    public int? Refills { get; set; }
    public string? Instructions { get; set; }
}
