/*
 * Holds an electronic prescription for a patient: its number, dates, status, controlled-substance
 * flag and pharmacy details. It also carries one medication described inline, plus an Items list
 * of medication lines. Optional links tie it to an examination and to the prescribing employee.
 */
namespace ValmeRex.Data.Models;

public class EPrescription : BaseEntity
{
    public Guid PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    public Guid? PrescribedByEmployeeId { get; set; }
    public string PrescriptionNumber { get; set; } = string.Empty;
    /// <summary>
    /// PrescriptionDate and PrescribedDate both take DateTime.UtcNow when the object is built, so a
    /// new prescription carries UTC times unless they are overwritten.
    /// </summary>
    public DateTime PrescriptionDate { get; set; } = DateTime.UtcNow;
    public DateTime PrescribedDate { get; set; } = DateTime.UtcNow;
    public DateTime? SentDate { get; set; }
    public EPrescriptionStatus Status { get; set; }
    /// <summary>
    /// IsControlledSubstance starts false.
    /// </summary>
    public bool IsControlledSubstance { get; set; }
    public string? DenialReason { get; set; }
    public string? Notes { get; set; }

    /// <summary>
    /// PharmacyId is optional, and the pharmacy name and phone are stored as text beside it.
    /// </summary>
    public Guid? PharmacyId { get; set; }
    public string? PharmacyName { get; set; }
    public string? PharmacyPhone { get; set; }

    /// <summary>
    /// These fields describe one medication on the prescription itself, separately from the
    /// per-line data in Items.
    /// </summary>
    public string MedicationName { get; set; } = string.Empty;
    public string? GenericName { get; set; }
    public string? Strength { get; set; }
    public string? DosageForm { get; set; }
    public string? Dosage { get; set; }
    public string? Frequency { get; set; }
    /// <summary>
    /// Duration is a bare number, and its unit is held in DurationUnit.
    /// </summary>
    public int? Duration { get; set; }
    public string? DurationUnit { get; set; }
    public int? Quantity { get; set; }
    public int? Refills { get; set; }
    public string? Instructions { get; set; }

    public virtual Patient Patient { get; set; } = null!;
    public virtual Employee? PrescribedByEmployee { get; set; }
    /// <summary>
    /// Items starts as an empty list.
    /// </summary>
    public virtual ICollection<EPrescriptionItem> Items { get; set; } = new List<EPrescriptionItem>();
}
