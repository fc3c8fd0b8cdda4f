/*
 * Input for a diagnosis suggestion: free-text symptoms for a patient, optionally tied to an
 * examination.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class AiDiagnosisRequestDto
{
    public string? Symptoms { get; set; }
    public Guid PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
}
