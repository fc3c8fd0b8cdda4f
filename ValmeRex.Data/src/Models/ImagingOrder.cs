/*
 * Holds one imaging request for a patient through its whole life. It starts with order details and
 * priority, then gains performed and report fields as Status moves on.
 */
namespace ValmeRex.Data.Models
{
    public class ImagingOrder : BaseEntity
    {
        public Guid PatientId { get; set; }
        public Patient Patient { get; set; } = null!;
        public Guid? ExaminationId { get; set; }
        /// <summary>
        /// Defaults to an empty string; nothing in this class generates it or keeps it unique.
        /// </summary>
        public string OrderNumber { get; set; } = string.Empty;
        public DateTime OrderDate { get; set; } = DateTime.UtcNow;

        public Guid? OrderedByEmployeeId { get; set; }
        /// <summary>
        /// Like Priority and Status, Modality has no initializer and starts at its enum's zero
        /// value.
        /// </summary>
        public ImagingModality Modality { get; set; }
        public string? BodyPart { get; set; }
        public string? StudyName { get; set; }
        // Structured exam-catalogue link.
        public Guid? InvestigationId { get; set; }
        // The visit-level investigation row linked to this order.
        public Guid? VisitMedicalInvestigationId { get; set; }
        public string? ClinicalIndication { get; set; }
        public string? SpecialInstructions { get; set; }
        public ImagingPriority Priority { get; set; }

        public ImagingOrderStatus Status { get; set; }

        // Performed / report
        public DateTime? PerformedDate { get; set; }
        public Guid? PerformedByEmployeeId { get; set; }
        public string? Findings { get; set; }
        public string? Impression { get; set; }
        public Guid? ReportedByEmployeeId { get; set; }
        public DateTime? ReportedDate { get; set; }
        /// <summary>
        /// A free-form string with no length limit declared here.
        /// </summary>
        public string? DicomStudyUid { get; set; }
        public string? AttachmentUrl { get; set; }
    }
}
