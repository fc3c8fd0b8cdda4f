/*
 * Gives each line a required medication, a dose with an optional calculation note, frequency,
 * duration in days, quantity, refills, instructions and whether substitution is allowed.
 */
namespace ValmeRex.Data.Models;

/// <summary>
/// One medication line of an EPrescription.
/// </summary>
public class EPrescriptionItem : BaseEntity
{
    public Guid EPrescriptionId { get; set; }
    public Guid MedicationId { get; set; }
    public string Dosage { get; set; } = string.Empty;
    public string? DosageCalculation { get; set; }
    public string Frequency { get; set; } = string.Empty;
    /// <summary>
    /// DurationDays is fixed in days, unlike the parent's Duration plus DurationUnit.
    /// </summary>
    public int DurationDays { get; set; }
    public int Quantity { get; set; }
    public int? Refills { get; set; }
    public string? Instructions { get; set; }
    /// <summary>
    /// SubstitutionAllowed starts false.
    /// </summary>
    public bool SubstitutionAllowed { get; set; }

    public virtual EPrescription EPrescription { get; set; } = null!;
    public virtual Medication Medication { get; set; } = null!;
}
