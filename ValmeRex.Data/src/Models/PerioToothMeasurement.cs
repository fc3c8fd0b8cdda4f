/*
 * Per-tooth readings of a periodontal exam. The site readings are free strings, and mobility and
 * furcation are optional integers.
 */
namespace ValmeRex.Data.Models
{
    public class PerioToothMeasurement : BaseEntity
    {
        public Guid PerioExamId { get; set; }
        public string ToothNumber { get; set; } = string.Empty;
        public string? PocketDepths { get; set; }
        public string? Recessions { get; set; }
        public string? Bleeding { get; set; }
        public string? Plaque { get; set; }
        public int? Mobility { get; set; }
        public int? Furcation { get; set; }
        /// <summary>
        /// IsMissing and IsImplant are separate flags, so both can be set at once.
        /// </summary>
        public bool IsMissing { get; set; }
        public bool IsImplant { get; set; }

        public PerioExam PerioExam { get; set; } = null!;
    }
}
