/*
 * Shapes for a medical certificate: one read shape and two input shapes. The read shape carries
 * both the enum CertificateType and a free-string Type, both IssueDate and IssuedDate, and two
 * date ranges, StartDate/EndDate and ValidFrom/ValidTo, so it can hold values from either input
 * shape. MedicalCertificateCreateDto uses the string Type with content, a day count and an
 * optional template. MedicalCertificateCreateUpdateDto uses the enum with validity dates,
 * recommendations and sick-leave days.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class MedicalCertificateDto
{
    public string CertificateNumber { get; set; } = string.Empty;
    public MedicalCertificateType CertificateType { get; set; }
    /// <summary>
    /// The enum member name of CertificateType, recomputed on each read; it ignores the string
    /// Type.
    /// </summary>
    public string CertificateTypeName => CertificateType.ToString();
    public string Content { get; set; } = string.Empty;
    public string Diagnosis { get; set; } = string.Empty;
    public DateTime? EndDate { get; set; }
    public Guid? ExaminationId { get; set; }
    public Guid Id { get; set; }
    public DateTime IssueDate { get; set; }
    public Guid? IssuedByEmployeeId { get; set; }
    public string? IssuedByName { get; set; }
    public DateTime IssuedDate { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// NumberOfDays and SickLeaveDays are separate nullable counts; nothing in this type derives
    /// either from the date fields.
    /// </summary>
    public int? NumberOfDays { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public string? Recommendations { get; set; }
    public int? SickLeaveDays { get; set; }
    public DateTime? StartDate { get; set; }
    public MedicalCertificateStatus Status { get; set; }
    public string StatusName => Status.ToString();
    public string Type { get; set; } = string.Empty;
    public DateTime? ValidFrom { get; set; }
    public DateTime? ValidTo { get; set; }
}

public class MedicalCertificateCreateDto
{
    public string Content { get; set; } = string.Empty;
    public string Diagnosis { get; set; } = string.Empty;
    public DateTime? EndDate { get; set; }
    public Guid? ExaminationId { get; set; }
    public Guid? IssuedByEmployeeId { get; set; }
    public string? Notes { get; set; }
    public int? NumberOfDays { get; set; }
    public Guid PatientId { get; set; }
    public DateTime? StartDate { get; set; }
    public Guid? TemplateId { get; set; }
    public string Type { get; set; } = string.Empty;
}

public class MedicalCertificateCreateUpdateDto
{
    public MedicalCertificateType CertificateType { get; set; }
    public string Diagnosis { get; set; } = string.Empty;
    public Guid? ExaminationId { get; set; }
    /// <summary>
    /// Nullable, unlike the read shape's Id, and the only input shape here that has an Id at all.
    /// </summary>
    public Guid? Id { get; set; }
    public string? Notes { get; set; }
    public Guid PatientId { get; set; }
    public string? Recommendations { get; set; }
    public int? SickLeaveDays { get; set; }
    public DateTime? ValidFrom { get; set; }
    public DateTime? ValidTo { get; set; }
}
