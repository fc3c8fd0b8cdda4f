/*
 * Tracks sending an EPrescription to a pharmacy. PharmacyTransmissionCreateDto names the
 * prescription and the pharmacy, and PharmacyTransmissionDto reports the attempt.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class PharmacyTransmissionDto
{
    public DateTime? AcknowledgedDate { get; set; }
    public Guid EPrescriptionId { get; set; }
    public string? ErrorMessage { get; set; }
    public Guid Id { get; set; }
    public string PharmacyName { get; set; } = string.Empty;
    public int RetryCount { get; set; }
    public DateTime SentDate { get; set; }
    public PharmacyTransmissionStatus Status { get; set; }
    /// <summary>
    /// Computed from Status on each read; an integer value with no named enum member comes out as
    /// its digits.
    /// </summary>
    public string StatusName => Status.ToString();
}

public class PharmacyTransmissionCreateDto
{
    public Guid EPrescriptionId { get; set; }
    /// <summary>
    /// A string here, while every other id in this file is a Guid.
    /// </summary>
    public string PharmacyId { get; set; } = string.Empty;
}
