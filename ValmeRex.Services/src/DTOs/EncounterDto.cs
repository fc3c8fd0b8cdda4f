/*
 * One patient encounter, optionally linked to a booking, a primary practitioner and an episode of
 * care. It records status, class, type, reason, start and end times, discharge disposition, the
 * charge and a participant list that starts empty.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class EncounterDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? BookingId { get; set; }
    public Guid? PrimaryPractitionerId { get; set; }
    public string? PrimaryPractitionerName { get; set; }
    public Guid? EpisodeOfCareId { get; set; }
    public EncounterStatus Status { get; set; }
    public EncounterClass EncounterClass { get; set; }
    public string? EncounterType { get; set; }
    public string? ReasonForVisit { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public string? DischargeDisposition { get; set; }
    public decimal? TotalCharge { get; set; }
    public string? Notes { get; set; }
    public List<EncounterParticipantDto> Participants { get; set; } = new();
}
