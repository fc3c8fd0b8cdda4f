/*
 * Stores a certificate issued to a patient, optionally from an examination, with its number, kind,
 * status, text body, diagnosis, validity period, sick-leave length and the issuing employee.
 */
namespace ValmeRex.Data.Models
{
    public class MedicalCertificate : BaseEntity
    {
        public Guid PatientId { get; set; }
        public Guid? ExaminationId { get; set; }
        public string CertificateNumber { get; set; } = string.Empty;
        /// <summary>
        /// Type and CertificateType use two different enums and are set on their own; nothing in
        /// this class relates one to the other.
        /// </summary>
        public CertificateType Type { get; set; }
        public MedicalCertificateType CertificateType { get; set; }
        public MedicalCertificateStatus Status { get; set; }
        public string Content { get; set; } = string.Empty;
        public string? Diagnosis { get; set; }
        public string? Recommendations { get; set; }
        public string? Notes { get; set; }
        public DateTime IssueDate { get; set; }
        /// <summary>
        /// IssueDate and IssuedDate are likewise separate stored values, as are the
        /// StartDate/EndDate and ValidFrom/ValidTo pairs.
        /// </summary>
        public DateTime IssuedDate { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int? NumberOfDays { get; set; }
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
        public int? SickLeaveDays { get; set; }
        public Guid? IssuedByEmployeeId { get; set; }

        public Patient Patient { get; set; } = null!;
        public Employee? IssuedByEmployee { get; set; }
    }
}
