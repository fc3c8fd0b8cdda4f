/*
 * Carries electronic prescriptions in three shapes. The read shape holds one medication's details
 * next to a list of item lines. The item shape describes a single medication line. The
 * create-or-update shape has a nullable Id. The read shape keeps Status as text and DurationUnit
 * as the DurationUnit enum. The create shape takes DurationUnit as a string and Refills as a
 * nullable int, so mapping between the two must convert both values.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class EPrescriptionDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? ExaminationId { get; set; }
    public Guid? PrescribedByEmployeeId { get; set; }
    public string? PrescribedByName { get; set; }
    public string PrescriptionNumber { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public DateTime PrescribedDate { get; set; }
    public DateTime? SentDate { get; set; }
    public Guid? PharmacyId { get; set; }
    public string? PharmacyName { get; set; }
    public string? Notes { get; set; }
    public bool IsControlledSubstance { get; set; }
    public string MedicationName { get; set; } = string.Empty;
    public string? GenericName { get; set; }
    public string? Strength { get; set; }
    public string? DosageForm { get; set; }
    public string? Dosage { get; set; }
    public string? Frequency { get; set; }
    public int? Duration { get; set; }
    public DurationUnit? DurationUnit { get; set; }
    public int? Quantity { get; set; }
    /// <summary>
    /// A plain int that reads 0 when unset, while the item and create shapes let refills be null.
    /// </summary>
    public int Refills { get; set; }
    public string? Instructions { get; set; }
    /// <summary>
    /// Starts as an empty list, so items can be added without a null check.
    /// </summary>
    public List<EPrescriptionItemDto> Items { get; set; } = new();
    public DateTime PrescriptionDate { get; set; }
    public string? PharmacyPhone { get; set; }
    /// <summary>
    /// Returns Status unchanged, because Status is already text.
    /// </summary>
    public string StatusName => Status;
}

public class EPrescriptionItemDto
{
    public Guid Id { get; set; }
    public Guid MedicationId { get; set; }
    public string? MedicationName { get; set; }
    public string Dosage { get; set; } = string.Empty;
    public string Frequency { get; set; } = string.Empty;
    /// <summary>
    /// Item lines fix the duration to days, unlike the read shape, whose Duration comes with a
    /// separate unit.
    /// </summary>
    public int DurationDays { get; set; }
    public int Quantity { get; set; }
    public int? Refills { get; set; }
    public string? Instructions { get; set; }
    /// <summary>
    /// Defaults to false, so substitution is off unless a caller sets it.
    /// </summary>
    public bool SubstitutionAllowed { get; set; }
}

public class EPrescriptionCreateUpdateDto
{
    public Guid? Id { get; set; }
    public Guid PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    public string MedicationName { get; set; } = string.Empty;
    public string? GenericName { get; set; }
    public string? Strength { get; set; }
    public string? DosageForm { get; set; }
    public string? Dosage { get; set; }
    public string? Frequency { get; set; }
    public int? Duration { get; set; }
    public string? DurationUnit { get; set; }
    public int? Quantity { get; set; }
    public int? Refills { get; set; }
    public string? Instructions { get; set; }
    public string? PharmacyName { get; set; }
    public string? PharmacyPhone { get; set; }
}
