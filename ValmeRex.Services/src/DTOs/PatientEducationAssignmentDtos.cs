/*
 * PatientEducationAssignmentDto reads back an education material given to a patient, with its view
 * and completion state. PatientEducationAssignmentCreateDto is the shape for making a new
 * assignment.
 */
namespace ValmeRex.Services.DTOs;

public class PatientEducationAssignmentDto
{
    public string? AssignedByName { get; set; }
    public DateTime AssignedDate { get; set; }
    /// <summary>
    /// Both EducationMaterialId, which is nullable, and MaterialId are held, and this class keeps
    /// no link between them.
    /// </summary>
    public Guid? EducationMaterialId { get; set; }
    public Guid Id { get; set; }
    public bool IsCompleted { get; set; }
    public bool IsViewed { get; set; }
    public Guid MaterialId { get; set; }
    public string? MaterialName { get; set; }
    public string? MaterialTitle { get; set; }
    public string? Notes { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public DateTime? ViewedDate { get; set; }
}

public class PatientEducationAssignmentCreateDto
{
    public Guid? AssignedByEmployeeId { get; set; }
    public Guid? ExaminationId { get; set; }
    /// <summary>
    /// MaterialId is required here, unlike EducationMaterialId on PatientEducationAssignCreateDto.
    /// </summary>
    public Guid MaterialId { get; set; }
    public string? Notes { get; set; }
    public Guid PatientId { get; set; }
}
