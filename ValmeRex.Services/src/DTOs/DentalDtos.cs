/*
 * Dental chart data: per-tooth records with a ToothCondition, procedures done on a tooth, and a
 * per-patient count summary. The using directive supplies the ToothCondition and
 * DentalProcedureStatus enums. The read-side procedure DTO derives a display label and a billed
 * flag from its own fields.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ToothRecordDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string ToothNumber { get; set; } = string.Empty;
    public ToothCondition Condition { get; set; }
    /// <summary>
    /// Enum member name, computed on read.
    /// </summary>
    public string ConditionName => Condition.ToString();
    public string? AffectedSurfaces { get; set; }
    public string? Notes { get; set; }
    public DateTime LastExaminedDate { get; set; }
    public List<DentalProcedureDto> Procedures { get; set; } = new();
}

public class ToothRecordCreateUpdateDto
{
    /// <summary>
    /// Id is nullable, so the same shape can be sent with or without an identifier.
    /// </summary>
    public Guid? Id { get; set; }
    public Guid PatientId { get; set; }
    public string ToothNumber { get; set; } = string.Empty;
    public ToothCondition Condition { get; set; }
    public string? AffectedSurfaces { get; set; }
    public string? Notes { get; set; }
}

public class DentalProcedureDto
{
    public Guid Id { get; set; }
    public Guid ToothRecordId { get; set; }
    public Guid PatientId { get; set; }
    public string ToothNumber { get; set; } = string.Empty;
    public string ProcedureName { get; set; } = string.Empty;
    public string? CdtCode { get; set; }
    /// <summary>
    /// ToothLabel joins the tooth number and surfaces with a space: "36" with "MO" gives "36 MO". A
    /// null or empty Surfaces gives "36" alone.
    /// </summary>
    public string? ToothLabel => string.IsNullOrEmpty(Surfaces) ? ToothNumber : $"{ToothNumber} {Surfaces}";
    public string? Surfaces { get; set; }
    public DateTime ProcedureDate { get; set; }
    public string? Notes { get; set; }
    public decimal Cost { get; set; }
    public DentalProcedureStatus Status { get; set; }
    public string StatusName => Status.ToString();
    public Guid? MedicalServiceId { get; set; }
    public Guid? PerformedByEmployeeId { get; set; }
    public string? PerformedByName { get; set; }
    public Guid? InvoiceItemId { get; set; }
    /// <summary>
    /// IsBilled is true exactly when InvoiceItemId has a value, so no separate flag has to be kept
    /// in step with the invoice link.
    /// </summary>
    public bool IsBilled => InvoiceItemId.HasValue;
    public Guid? ExaminationId { get; set; }
}

public class DentalProcedureCreateDto
{
    public Guid ToothRecordId { get; set; }
    /// <summary>
    /// Optional here, alongside the required ToothRecordId.
    /// </summary>
    public string? ToothNumber { get; set; }
    public Guid PatientId { get; set; }
    public string ProcedureName { get; set; } = string.Empty;
    public Guid? MedicalServiceId { get; set; }
    public Guid? PerformedByEmployeeId { get; set; }
    public string? CdtCode { get; set; }
    public string? Surfaces { get; set; }
    /// <summary>
    /// Nullable on create, although DentalProcedureDto.ProcedureDate is not.
    /// </summary>
    public DateTime? ProcedureDate { get; set; }
    public string? Notes { get; set; }
    public decimal Cost { get; set; }
    public DentalProcedureStatus Status { get; set; }
    public Guid? ExaminationId { get; set; }
}

public class DentalChartSummaryDto
{
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public int TotalTeeth { get; set; }
    public int HealthyTeeth { get; set; }
    public int DecayedTeeth { get; set; }
    public int MissingTeeth { get; set; }
    public int FilledTeeth { get; set; }
    public int TotalProcedures { get; set; }
    public DateTime? LastExamDate { get; set; }
}
