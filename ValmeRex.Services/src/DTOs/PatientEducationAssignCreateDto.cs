/*
 * Asks to give a patient an education material, with both the material and the examination
 * optional.
 */
namespace ValmeRex.Services.DTOs;

public class PatientEducationAssignCreateDto
{
    public Guid? EducationMaterialId { get; set; }
    public Guid? ExaminationId { get; set; }
    public Guid PatientId { get; set; }
}
