/*
 * Request to order one or more lab tests for a patient, optionally tied to an examination.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CreateLabOrderDto
{
    public List<Guid> TestIds { get; set; } = new();
    public Guid PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    public Guid OrderedById { get; set; }
    public string Priority { get; set; } = string.Empty;
    public string? ClinicalNotes { get; set; }
}
