/*
 * Describes a scheduled procedure: its patient, primary surgeon and room, the planned date, the
 * actual times, and notes from before, during and after. Status and Outcome are plain strings
 * rather than enums, so any text is accepted.
 */
namespace ValmeRex.Services.DTOs;

public class ProcedureRecordDto
{
    public string AnesthesiaType { get; set; } = string.Empty;
    public string Complications { get; set; } = string.Empty;
    /// <summary>
    /// StartTime and EndTime are nullable and kept apart from ScheduledDate, so a record can hold a
    /// schedule before any actual times exist.
    /// </summary>
    public DateTime? EndTime { get; set; }
    public int? EstimatedDurationMinutes { get; set; }
    public Guid? ExaminationId { get; set; }
    public Guid Id { get; set; }
    public string? IntraOpNotes { get; set; }
    public string Outcome { get; set; } = string.Empty;
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public string? PostOpNotes { get; set; }
    public string? PreOpNotes { get; set; }
    public Guid? PrimarySurgeonId { get; set; }
    /// <summary>
    /// Name fields default to empty text even when the matching id is null.
    /// </summary>
    public string PrimarySurgeonName { get; set; } = string.Empty;
    public string ProcedureCode { get; set; } = string.Empty;
    public string ProcedureName { get; set; } = string.Empty;
    public Guid? RoomId { get; set; }
    public string RoomName { get; set; } = string.Empty;
    public DateTime ScheduledDate { get; set; }
    public DateTime? StartTime { get; set; }
    public string Status { get; set; } = string.Empty;
}
