/*
 * Asks for a portal account for a patient, with an optional email.
 */
namespace ValmeRex.Services.DTOs;

public class PatientPortalCreateDto
{
    public string? Email { get; set; }
    public Guid PatientId { get; set; }
}
