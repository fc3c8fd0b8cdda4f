/*
 * Records one patient's place in a disease programme: the programme, enrolment and completion
 * dates, the next review, a status as text, and an optional assigned employee.
 */
namespace ValmeRex.Services.DTOs;

public class PatientDiseaseEnrollmentDto
{
    public Guid? AssignedEmployeeId { get; set; }
    public string? AssignedEmployeeName { get; set; }
    /// <summary>
    /// CompletedDate is nullable, so an enrolment may have none.
    /// </summary>
    public DateTime? CompletedDate { get; set; }
    public Guid DiseaseProgramId { get; set; }
    public DateTime EnrolledDate { get; set; }
    public Guid Id { get; set; }
    public DateTime? NextReviewDate { get; set; }
    public string? Notes { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public string? ProgramName { get; set; }
    public string Status { get; set; } = string.Empty;
}
