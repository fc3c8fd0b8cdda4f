/*
 * An episode of care for a patient, with an optional managing practitioner, status, type,
 * diagnosis, a period that may have no end, and an encounter count.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class EpisodeOfCareDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? ManagingPractitionerId { get; set; }
    public string? ManagingPractitionerName { get; set; }
    public EpisodeOfCareStatus Status { get; set; }
    public string? Type { get; set; }
    public string? Diagnosis { get; set; }
    public DateTime PeriodStart { get; set; }
    public DateTime? PeriodEnd { get; set; }
    public string? Notes { get; set; }
    public int EncounterCount { get; set; }
}
