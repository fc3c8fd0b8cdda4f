/*
 * One booking reported as a conflict, with Kind taken from BookingConflictKind, plus the booking's
 * number, times, and patient, resource and doctor names.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class BookingConflictDto
{
    public Guid BookingId { get; set; }
    public BookingConflictKind Kind { get; set; }
    public int Number { get; set; }
    public string? PatientName { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public string? ResourceName { get; set; }
    public string? DoctorName { get; set; }
}
