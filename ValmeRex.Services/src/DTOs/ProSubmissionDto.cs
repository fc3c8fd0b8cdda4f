/*
 * One patient's answers to a ProInstrument, stored as a JSON string, with the instrument and
 * patient names copied for display.
 */
namespace ValmeRex.Services.DTOs;

public class ProSubmissionDto
{
    public Guid? AdministeredByEmployeeId { get; set; }
    public string? AdministeredByName { get; set; }
    public string AnswersJson { get; set; } = string.Empty;
    public DateTime? CompletedDate { get; set; }
    public Guid Id { get; set; }
    public string? Notes { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public Guid ProInstrumentId { get; set; }
    public string ProInstrumentName { get; set; } = string.Empty;
    public string ScoreInterpretation { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so a submission can have no score; ScoreInterpretation still defaults to empty
    /// text.
    /// </summary>
    public decimal? TotalScore { get; set; }
}
