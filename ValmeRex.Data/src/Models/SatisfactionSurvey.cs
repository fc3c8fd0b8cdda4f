/*
 * Stores one patient's survey answers, optionally tied to an examination.
 */
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models
{
    /// <summary>
    /// A patient satisfaction survey.
    /// </summary>
    public class SatisfactionSurvey : BaseEntity
    {
        public Guid PatientId { get; set; }
        public Patient Patient { get; set; } = null!;
        public Guid? ExaminationId { get; set; }
        public DateTime SurveyDate { get; set; } = DateTime.UtcNow;

        // Rating dimensions.
        public int OverallRating { get; set; }
        /// <summary>
        /// Nullable; no attribute here bounds the value to the 0-10 range.
        /// </summary>
        public int? NpsScore { get; set; }          // 0-10: "Would you recommend us?"
        /// <summary>
        /// Optional ratings stay null when unanswered, while the non-nullable OverallRating
        /// defaults to zero.
        /// </summary>
        public int? WaitTimeRating { get; set; }
        public int? StaffFriendlinessRating { get; set; }
        public int? CleanllinessRating { get; set; }
        public int? DoctorRating { get; set; }
        public int? OverallExperienceRating { get; set; }

        public string? Comments { get; set; }
        public string? ImprovementSuggestions { get; set; }

        /// <summary>False = do-not-contact.</summary>
        public bool CanContact { get; set; }
    }
}
