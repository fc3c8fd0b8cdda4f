/*
 * Holds the vaccine catalog, the doses given to patients, and the doses a patient is due for. Each
 * vaccine records its dose count, spacing and age window. A record ties one numbered dose of one
 * vaccine to a patient with batch, site, route, who gave it and the next due date. A due entry
 * names the next dose with recommended and catch-up ages and whether it is overdue.
 */
namespace ValmeRex.Services.DTOs;

public class VaccineDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Code { get; set; }
    public string? Description { get; set; }
    public string? Manufacturer { get; set; }
    public int DoseCount { get; set; }
    public int? IntervalDays { get; set; }
    public int? MinAgeMonths { get; set; }
    public int? MaxAgeMonths { get; set; }
    public string? TargetDisease { get; set; }
    public bool IsActive { get; set; } = true;

    /// <summary>The stored name of DoseCount.</summary>
    public int StandardDoses { get => DoseCount; set => DoseCount = value; }

    /// <summary>The stored name of IntervalDays.</summary>
    public int? DaysBetweenDoses { get => IntervalDays; set => IntervalDays = value; }
}

public class VaccinationRecordDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid VaccineId { get; set; }
    public string VaccineName { get; set; } = string.Empty;
    /// <summary>
    /// Non-null and starting empty, while VaccineDto.Code is nullable.
    /// </summary>
    public string VaccineCode { get; set; } = string.Empty;
    public int DoseNumber { get; set; }
    public DateTime AdministeredDate { get; set; }
    public string? BatchNumber { get; set; }
    public string? Site { get; set; }
    public string? Route { get; set; }
    /// <summary>
    /// Both a free-text name and an optional employee id can be kept; AdministeredByName is a
    /// separate field.
    /// </summary>
    public string? AdministeredBy { get; set; }
    public Guid? AdministeredByEmployeeId { get; set; }
    public string? AdministeredByName { get; set; }
    public DateTime? NextDoseDate { get; set; }
    public string? AdverseReaction { get; set; }
    public string? Notes { get; set; }
}

public class VaccinationRecordCreateDto
{
    public Guid PatientId { get; set; }
    public Guid VaccineId { get; set; }
    /// <summary>
    /// Starts at 1, so a record built without a dose number counts as the first dose.
    /// </summary>
    public int DoseNumber { get; set; } = 1;
    public DateTime AdministeredDate { get; set; }
    public string? BatchNumber { get; set; }
    public string? Site { get; set; }
    public string? Route { get; set; }
    public string? AdministeredBy { get; set; }
    public Guid? AdministeredByEmployeeId { get; set; }
    /// <summary>Null lets the service derive it from the vaccine's interval.</summary>
    public DateTime? NextDoseDate { get; set; }
    public string? AdverseReaction { get; set; }
    public string? Notes { get; set; }
}

/// <summary>
/// The next dose of a vaccine a patient is due for.
/// </summary>
public class VaccinationDueDto
{
    public Guid VaccineId { get; set; }
    public string VaccineName { get; set; } = string.Empty;
    public string? VaccineCode { get; set; }
    public int DoseNumber { get; set; }
    /// <summary>
    /// Both ages are in months and nullable; either may be missing for a vaccine.
    /// </summary>
    public int? RecommendedAgeMonths { get; set; }
    public int? CatchUpAgeMonths { get; set; }
    public bool IsOverdue { get; set; }
    /// <summary>
    /// Null when no earlier dose of this vaccine is recorded.
    /// </summary>
    public DateTime? LastAdministeredDate { get; set; }
}
