/*
 * Records performed procedures in two shapes: ProcedureLogCreateUpdateDto is the input and
 * ProcedureLogDto is the read shape. Only the input carries Assistant and ExaminationId. Only the
 * read shape has PatientName and the computed OutcomeName.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ProcedureLogDto
{
    public string AnesthesiaType { get; set; } = string.Empty;
    public string Complications { get; set; } = string.Empty;
    public int? DurationMinutes { get; set; }
    public DateTime? FollowUpDate { get; set; }
    public Guid Id { get; set; }
    public string? OperativeNotes { get; set; }
    public ProcedureOutcome Outcome { get; set; }
    /// <summary>
    /// Computed from Outcome on each read; a value with no named member comes out as its number as
    /// text.
    /// </summary>
    public string OutcomeName => Outcome.ToString();
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public string PerformedBy { get; set; } = string.Empty;
    public string? PostOpInstructions { get; set; }
    public string ProcedureCode { get; set; } = string.Empty;
    public DateTime ProcedureDate { get; set; }
    public string ProcedureName { get; set; } = string.Empty;
}

public class ProcedureLogCreateUpdateDto
{
    public string AnesthesiaType { get; set; } = string.Empty;
    /// <summary>
    /// Accepted on input only; ProcedureLogDto has no matching property to return it.
    /// </summary>
    public string Assistant { get; set; } = string.Empty;
    public string Complications { get; set; } = string.Empty;
    public int? DurationMinutes { get; set; }
    public Guid? ExaminationId { get; set; }
    public DateTime? FollowUpDate { get; set; }
    /// <summary>
    /// Nullable here, unlike ProcedureLogDto.Id, so a request may leave it unset.
    /// </summary>
    public Guid? Id { get; set; }
    public string? OperativeNotes { get; set; }
    public ProcedureOutcome Outcome { get; set; }
    public Guid PatientId { get; set; }
    public string PerformedBy { get; set; } = string.Empty;
    public string? PostOpInstructions { get; set; }
    public string ProcedureCode { get; set; } = string.Empty;
    public DateTime ProcedureDate { get; set; }
    public string ProcedureName { get; set; } = string.Empty;
}
