/*
 * Carries examinations between callers and the service layer. The read shape returns vital signs
 * as doubles and free-text findings. It also returns the linked diagnoses, ICD codes,
 * prescriptions, investigations, specialty fields and dental procedures as full objects. The
 * create-or-update shape sends the same vitals, but refers to diagnoses and ICD codes by id and to
 * prescriptions and investigations through create shapes. A sync shape and a filter shape complete
 * the set.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ExaminationDto
{
    public Guid Id { get; set; }
    public DateTime Date { get; set; }
    public Guid? BookingId { get; set; }
    public Guid? PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? EmployeeId { get; set; }
    /// <summary>
    /// These vitals are non-nullable doubles, so an unrecorded reading arrives as 0 and looks the
    /// same as a real zero.
    /// </summary>
    public double Temperature { get; set; }
    public double Weight { get; set; }
    public double RespiratoryRate { get; set; }
    public double BloodPressureHigh { get; set; }
    public double BloodPressureLow { get; set; }
    public double HeartRate { get; set; }
    public double SpO2 { get; set; }
    public string? SubjectiveData { get; set; }
    public string? ObjectiveData { get; set; }
    public string? PositiveData { get; set; }
    public int FollowUpPeriod { get; set; }
    public string? FollowUpData { get; set; }
    public List<DiagnosisDto> Diagnoses { get; set; } = new();
    public List<IcdCodeDto> SelectedIcdCodes { get; set; } = new();
    public List<PrescriptionDto> Prescriptions { get; set; } = new();
    public List<InvestigationDto> Investigations { get; set; } = new();
    public Guid? ExaminationTemplateId { get; set; }
    /// <summary>
    /// Extra vital readings keyed by a name string; this and the section values below start as
    /// empty dictionaries rather than null.
    /// </summary>
    public Dictionary<string, double> CustomVitalValues { get; set; } = new();
    public Dictionary<string, string> SectionFieldValues { get; set; } = new();
    public List<CustomFieldValueDto> SpecialtyFields { get; set; } = new();
    public List<DentalProcedureDto> DentalProcedures { get; set; } = new();
}

public class ExaminationCreateUpdateDto
{
    public Guid? Id { get; set; }
    public Guid? BookingId { get; set; }
    public Guid? PatientId { get; set; }
    public DateTime Date { get; set; }
    public int FollowUpPeriod { get; set; }
    public Guid? ExaminationTemplateId { get; set; }
    public Dictionary<string, double> CustomVitalValues { get; set; } = new();
    public Dictionary<string, string> SectionFieldValues { get; set; } = new();
    public Guid? EmployeeId { get; set; }
    public double Temperature { get; set; }
    public double Weight { get; set; }
    public double RespiratoryRate { get; set; }
    public double BloodPressureHigh { get; set; }
    public double BloodPressureLow { get; set; }
    public double HeartRate { get; set; }
    public double SpO2 { get; set; }
    public string? SubjectiveData { get; set; }
    public string? ObjectiveData { get; set; }
    public string? PositiveData { get; set; }
    public string? FollowUpData { get; set; }
    /// <summary>
    /// Diagnoses and ICD codes are sent only as ids, while the read shape returns them as full
    /// objects.
    /// </summary>
    public List<Guid> DiagnosisIds { get; set; } = new();
    public List<Guid> SelectedIcdCodeIds { get; set; } = new();
    public List<PrescriptionCreateDto> Prescriptions { get; set; } = new();
    public List<InvestigationCreateDto> Investigations { get; set; } = new();
    /// <summary>
    /// Defaults to false when a caller does not set it.
    /// </summary>
    public bool PreserveOnlineOnlyRelationships { get; set; }
}

/// <summary>
/// Every criterion is optional; a null value applies no limit on that property.
/// </summary>
public class ExaminationFilterDto
{
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    public Guid? PatientId { get; set; }
    public Guid? EmployeeId { get; set; }
    public string? SearchTerm { get; set; }
}

/// <summary>
/// Inherits its shared sync fields from SyncEntityBase. Its vitals are nullable, so a missing
/// reading stays null instead of 0. Blood pressure comes as systolic and diastolic ints instead of
/// high and low doubles, and weight and temperature are decimals, so values must be converted when
/// moving data to the other shapes.
/// </summary>
public class ExaminationSyncDto : SyncEntityBase
{
    public DateTime Date { get; set; }
    public Guid? BookingId { get; set; }
    public decimal? Weight { get; set; }
    public int? SystolicBP { get; set; }
    public int? DiastolicBP { get; set; }
    public decimal? Temperature { get; set; }
    public int? RespiratoryRate { get; set; }
    public string? PositiveData { get; set; }
    public string? FollowUpData { get; set; }
    public List<Guid> DiagnosisIds { get; set; } = new();
    public List<PrescriptionSyncDto> Prescriptions { get; set; } = new();
}

public class ExaminationIcdCodeDto
{
    public Guid Id { get; set; }
    public Guid ExaminationId { get; set; }
    public Guid IcdCodeId { get; set; }
    public string? IcdCode { get; set; }
    public string? IcdDescription { get; set; }
    /// <summary>
    /// Defaults to false unless a caller marks the code as primary.
    /// </summary>
    public bool IsPrimary { get; set; }
    public string? Notes { get; set; }
}

public class InvestigationDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Category { get; set; }
    public string? Result { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Reads as the LabOrderPriority member with value 0 when not set.
    /// </summary>
    public LabOrderPriority Priority { get; set; }
    public int? TurnaroundHours { get; set; }
}

public class InvestigationCreateDto
{
    /// <summary>
    /// Names the investigation only by its id; the name, description and category appear only on
    /// the read shape.
    /// </summary>
    public Guid InvestigationId { get; set; }
    public string? Result { get; set; }
    public string? Notes { get; set; }
    public LabOrderPriority Priority { get; set; }
}
