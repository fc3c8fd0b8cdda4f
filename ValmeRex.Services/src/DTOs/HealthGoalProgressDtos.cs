/*
 * Two shapes for one recorded value against a patient health goal: the read shape adds the Id and
 * recorded date, while the create shape omits both.
 */
namespace ValmeRex.Services.DTOs;

public class HealthGoalProgressDto
{
    public Guid Id { get; set; }
    public Guid PatientHealthGoalId { get; set; }
    public decimal Value { get; set; }
    public DateTime RecordedDate { get; set; }
    public bool RecordedByPatient { get; set; }
    public string? Notes { get; set; }
}

public class HealthGoalProgressCreateDto
{
    public Guid PatientHealthGoalId { get; set; }
    public string? Notes { get; set; }
    public decimal Value { get; set; }
    public bool RecordedByPatient { get; set; }
}
