/*
 * Covers a booking request made online. OnlineBookingRequestCreateDto carries what the requester
 * enters, and OnlineBookingRequestDto adds the id, status, submission and processing times, the
 * linked booking and any rejection reason. The patient is given by name and contact details, and
 * PatientId on the read side is nullable.
 */
namespace ValmeRex.Services.DTOs;

public class OnlineBookingRequestDto
{
    /// <summary>
    /// ConfirmedBookingId is nullable, so a request may exist with no booking linked.
    /// </summary>
    public Guid? ConfirmedBookingId { get; set; }
    public Guid Id { get; set; }
    public Guid? MedicalServiceId { get; set; }
    public string? Notes { get; set; }
    public string? PatientEmail { get; set; }
    public Guid? PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public string? PatientPhone { get; set; }
    public DateTime PreferredDate { get; set; }
    public Guid? PreferredEmployeeId { get; set; }
    public string? PreferredEmployeeName { get; set; }
    /// <summary>
    /// PreferredTime is a TimeSpan kept apart from PreferredDate, and it may be null.
    /// </summary>
    public TimeSpan? PreferredTime { get; set; }
    public DateTime? ProcessedAt { get; set; }
    public string? Reason { get; set; }
    public string? RejectionReason { get; set; }
    public string ServiceName { get; set; } = string.Empty;
    /// <summary>
    /// Status is free text here, not an enum.
    /// </summary>
    public string Status { get; set; } = string.Empty;
    public DateTime SubmittedAt { get; set; }
}

/// <summary>
/// Has no PatientId, Status or id, only the fields the requester enters.
/// </summary>
public class OnlineBookingRequestCreateDto
{
    public Guid? MedicalServiceId { get; set; }
    public string? Notes { get; set; }
    public string? PatientEmail { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public string? PatientPhone { get; set; }
    public DateTime PreferredDate { get; set; }
    public Guid? PreferredEmployeeId { get; set; }
    public TimeSpan? PreferredTime { get; set; }
    public string? Reason { get; set; }
}
