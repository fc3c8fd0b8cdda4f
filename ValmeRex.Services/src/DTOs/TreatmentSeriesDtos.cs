/*
 * Holds a patient's course of treatment sessions: the read view with completed-session progress
 * and a status name, and the create/update input. Status travels as the TreatmentSeriesStatus
 * number, and the session frequency as raw JSON.
 */
namespace ValmeRex.Services.DTOs;

public class TreatmentSeriesDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public string Name { get; set; } = string.Empty;
    public int TotalSessions { get; set; }
    /// <summary>
    /// Only the read view has this; the input cannot set progress.
    /// </summary>
    public int CompletedSessions { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public string? FrequencyJson { get; set; }
    /// <summary>TreatmentSeriesStatus as its number.</summary>
    public int Status { get; set; }
    /// <summary>
    /// Set separately from Status rather than computed, so nothing in this class keeps the two in
    /// step.
    /// </summary>
    public string StatusName { get; set; } = string.Empty;
    public string? Notes { get; set; }
}

public class TreatmentSeriesCreateUpdateDto
{
    public Guid? Id { get; set; }
    public Guid PatientId { get; set; }
    public string Name { get; set; } = string.Empty;
    public int TotalSessions { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public string? FrequencyJson { get; set; }
    /// <summary>TreatmentSeriesStatus as its number.</summary>
    public int Status { get; set; }
    public string? Notes { get; set; }
}
