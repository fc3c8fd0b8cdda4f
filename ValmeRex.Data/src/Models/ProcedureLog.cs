/*
 * A record of a procedure performed on a patient, optionally tied to an examination, with staff
 * names, anesthesia, duration, outcome and notes.
 */
namespace ValmeRex.Data.Models
{
    public class ProcedureLog : BaseEntity
    {
        public Guid PatientId { get; set; }
        public Guid? ExaminationId { get; set; }
        public string ProcedureName { get; set; } = string.Empty;
        public string? ProcedureCode { get; set; }
        public DateTime ProcedureDate { get; set; }
        /// <summary>
        /// PerformedBy and Assistant are free-text names, not employee references.
        /// </summary>
        public string? PerformedBy { get; set; }
        public string? Assistant { get; set; }
        public string? AnesthesiaType { get; set; }
        public int? DurationMinutes { get; set; }
        public string? Complications { get; set; }
        public ProcedureOutcome Outcome { get; set; }
        public string? OperativeNotes { get; set; }
        public string? PostOpInstructions { get; set; }
        /// <summary>
        /// FollowUpDate is optional and kept apart from ProcedureDate.
        /// </summary>
        public DateTime? FollowUpDate { get; set; }

        public Patient Patient { get; set; } = null!;
    }
}
