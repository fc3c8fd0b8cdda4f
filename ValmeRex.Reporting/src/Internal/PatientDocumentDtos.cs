/*
 * Plain row classes, internal to the assembly, each holding one record's fields as public settable
 * properties with no logic. Required text fields default to an empty string, so they are never
 * null on a new row. Optional text and dates are nullable and stay null until set.
 */
namespace ValmeRex.Reporting.Internal;

/// <summary>
/// Pairs an optional Option label with a decimal Total; a new row has a null label and a total of
/// zero.
/// </summary>
internal class TreatmentPlanTotalRow
{
    public string? Option { get; set; }
    public decimal Total { get; set; }
}

internal class CarePlanRenderRow
{
    public string Title { get; set; } = string.Empty;
    public string? PatientName { get; set; }
    public string? AssignedByName { get; set; }
    public string? TemplateName { get; set; }
    /// <summary>
    /// StartDate is required and is DateTime.MinValue if never set, unlike EndDate, which stays
    /// null.
    /// </summary>
    public DateTime StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public string StatusName { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Goals { get; set; }
    public string? Notes { get; set; }
}

internal class CarePlanActivityRow
{
    /// <summary>
    /// ActivityType and Status are plain strings here, not enums.
    /// </summary>
    public string Title { get; set; } = string.Empty;
    public string ActivityType { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public DateTime? ScheduledDate { get; set; }
    public string? AssignedToName { get; set; }
    public string? Description { get; set; }
}

internal class ConsentFormRenderRow
{
    public string? PatientName { get; set; }
    public string TypeName { get; set; } = string.Empty;
    public string ConsentText { get; set; } = string.Empty;
    public bool IsGranted { get; set; }
    /// <summary>
    /// Carries a text alongside the IsGranted flag; nothing in this class keeps the two in step.
    /// </summary>
    public string GrantedText { get; set; } = string.Empty;
    public DateTime ConsentDate { get; set; }
    public string? SignedByName { get; set; }
    public string? SignerRelationship { get; set; }
    public string? WitnessName { get; set; }
    public string? ObtainedByName { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public bool IsRevoked { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Raw image bytes; null means no signature image was set.
    /// </summary>
    public byte[]? SignatureImage { get; set; }
}

internal class ProcedureNoteRenderRow
{
    public string? ProcedureCode { get; set; }
    public string ProcedureName { get; set; } = string.Empty;
    public string? PatientName { get; set; }
    public string? PrimarySurgeonName { get; set; }
    public string? RoomName { get; set; }
    public DateTime ScheduledDate { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public string StatusName { get; set; } = string.Empty;
    public string? AnesthesiaType { get; set; }
    public string? PreOpNotes { get; set; }
    public string? IntraOpNotes { get; set; }
    public string? PostOpNotes { get; set; }
    public string? Complications { get; set; }
    public string? Outcome { get; set; }
}

internal class GrowthChartRenderRow
{
    public string? PatientName { get; set; }
    /// <summary>
    /// A count stored on its own; nothing here ties it to a list of measurement rows.
    /// </summary>
    public int MeasurementCount { get; set; }
}

internal class GrowthMeasurementRow
{
    public DateTime MeasurementDate { get; set; }
    public int AgeMonths { get; set; }
    /// <summary>
    /// Every measurement and percentile is nullable, so a row can hold some values and leave the
    /// rest null.
    /// </summary>
    public double? HeightCm { get; set; }
    public double? WeightKg { get; set; }
    public double? HeadCircumferenceCm { get; set; }
    public double? Bmi { get; set; }
    public double? HeightPercentile { get; set; }
    public double? WeightPercentile { get; set; }
    public double? BmiPercentile { get; set; }
}

internal class MedicationStatementRenderRow
{
    public string MedicationName { get; set; } = string.Empty;
    public string? PatientName { get; set; }
    public string? RecordedByName { get; set; }
    public string StatusName { get; set; } = string.Empty;
    public string? Dosage { get; set; }
    public string? Frequency { get; set; }
    public string? Route { get; set; }
    public DateTime? EffectiveStart { get; set; }
    public DateTime? EffectiveEnd { get; set; }
    /// <summary>
    /// DateAsserted is required, while the effective start and end dates are optional.
    /// </summary>
    public DateTime DateAsserted { get; set; }
    public string? InformationSource { get; set; }
    public string? ReasonForUse { get; set; }
    public string? Notes { get; set; }
}
