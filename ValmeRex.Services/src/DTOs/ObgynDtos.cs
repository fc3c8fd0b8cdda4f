/*
 * Obstetric records: a pregnancy with its history counts and delivery fields, plus antenatal
 * visits listed beneath it. The using directive supplies PregnancyStatus. Gestational age on
 * PregnancyDto is recomputed from Lmp on every read. A visit instead carries a stored week number.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class PregnancyDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public DateTime Lmp { get; set; }
    /// <summary>
    /// Edd is a stored value and is not derived from Lmp in this class.
    /// </summary>
    public DateTime Edd { get; set; }
    /// <summary>
    /// Whole weeks from Lmp to the current UTC time, truncated toward zero. An Lmp 45 days ago
    /// gives 45/7 = 6.43, so 6. The value grows as time passes without any write. An Lmp in the
    /// future gives 0 for up to 6 days ahead and negative values beyond that. The subtraction
    /// ignores DateTimeKind, so a local Lmp shifts the result by the UTC offset.
    /// </summary>
    public int GestationalWeeks => (int)((DateTime.UtcNow - Lmp).TotalDays / 7);
    public int Gravida { get; set; }
    public int Para { get; set; }
    public int Abortions { get; set; }
    public string? BloodType { get; set; }
    public string? RhFactor { get; set; }
    public PregnancyStatus Status { get; set; }
    public string StatusName => Status.ToString();
    public string? RiskFactors { get; set; }
    public string? Notes { get; set; }
    public DateTime? DeliveryDate { get; set; }
    public string? DeliveryType { get; set; }
    public string? DeliveryOutcome { get; set; }
    public int VisitCount { get; set; }
    public List<AntenatalVisitDto> AntenatalVisits { get; set; } = new();
}

public class PregnancyCreateUpdateDto
{
    public Guid? Id { get; set; }
    public Guid PatientId { get; set; }
    public DateTime Lmp { get; set; }
    /// <summary>
    /// Gravida defaults to 1, while Para and Abortions default to 0.
    /// </summary>
    public int Gravida { get; set; } = 1;
    public int Para { get; set; }
    public int Abortions { get; set; }
    public string? BloodType { get; set; }
    public string? RhFactor { get; set; }
    public string? RiskFactors { get; set; }
    public string? Notes { get; set; }
}

public class AntenatalVisitDto
{
    public Guid Id { get; set; }
    public Guid PregnancyId { get; set; }
    public DateTime VisitDate { get; set; }
    /// <summary>
    /// Unlike PregnancyDto.GestationalWeeks, this is a stored number recorded with the visit.
    /// </summary>
    public int GestationalWeeks { get; set; }
    public double? Weight { get; set; }
    public double? BloodPressureSys { get; set; }
    public double? BloodPressureDia { get; set; }
    public double? FundalHeight { get; set; }
    public int? FetalHeartRate { get; set; }
    public string? FetalPresentation { get; set; }
    public string? UrineProtein { get; set; }
    public string? UrineGlucose { get; set; }
    public double? Hemoglobin { get; set; }
    public string? Notes { get; set; }
    public string? NextVisitPlan { get; set; }
}

public class AntenatalVisitCreateDto
{
    public Guid PregnancyId { get; set; }
    public Guid? ExaminationId { get; set; }
    /// <summary>
    /// Supplied by the caller. The create shape has no VisitDate.
    /// </summary>
    public int GestationalWeeks { get; set; }
    public double? Weight { get; set; }
    public double? BloodPressureSys { get; set; }
    public double? BloodPressureDia { get; set; }
    public double? FundalHeight { get; set; }
    public int? FetalHeartRate { get; set; }
    public string? FetalPresentation { get; set; }
    public string? UrineProtein { get; set; }
    public string? UrineGlucose { get; set; }
    public double? Hemoglobin { get; set; }
    public string? Notes { get; set; }
    public string? NextVisitPlan { get; set; }
}
