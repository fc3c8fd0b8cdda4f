/*
 * Carries an exam for one patient, with PerioToothDto rows and an optional PerioSummaryDto; Id and
 * ExaminerEmployeeId are nullable, so an exam can be sent without them.
 */
namespace ValmeRex.Services.DTOs;

public class PerioExamDto
{
    public DateTime ExamDate { get; set; }
    public Guid? ExaminerEmployeeId { get; set; }
    public string ExaminerName { get; set; } = string.Empty;
    public Guid? Id { get; set; }
    public string? Notes { get; set; }
    public Guid PatientId { get; set; }
    public PerioSummaryDto? Summary { get; set; }
    public List<PerioToothDto> Teeth { get; set; } = new();
}
