/*
 * A refill request against an EPrescription. PrescriptionRefillCreateDto carries only the
 * prescription, the patient and notes. PrescriptionRefillDto adds the refill number, dates, status
 * and outcome details.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class PrescriptionRefillDto
{
    /// <summary>
    /// The approval, dispensing and denial fields are nullable, so a request can be returned before
    /// any of them is set.
    /// </summary>
    public DateTime? ApprovedDate { get; set; }
    public string? DenialReason { get; set; }
    public DateTime? DispensedDate { get; set; }
    public Guid EPrescriptionId { get; set; }
    public Guid Id { get; set; }
    public bool IsAutoApproved { get; set; }
    public string? MedicationName { get; set; }
    public string? Notes { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public int RefillNumber { get; set; }
    public DateTime RequestedDate { get; set; }
    public RefillStatus Status { get; set; }
    /// <summary>
    /// Computed from Status on each read, so it never needs to be set.
    /// </summary>
    public string StatusName => Status.ToString();
}

public class PrescriptionRefillCreateDto
{
    public Guid EPrescriptionId { get; set; }
    public string? Notes { get; set; }
    public Guid PatientId { get; set; }
}
