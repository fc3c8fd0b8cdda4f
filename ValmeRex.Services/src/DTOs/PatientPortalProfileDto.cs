/*
 * Holds what the portal shows of a patient: name, birth date, gender and blood type as text,
 * contact details, and allergies as PatientAllergyDto items.
 */
namespace ValmeRex.Services.DTOs;

public class PatientPortalProfileDto
{
    public List<PatientAllergyDto> Allergies { get; set; } = new();
    public DateTime BirthDate { get; set; }
    public string BloodType { get; set; } = string.Empty;
    public string? Email { get; set; }
    public string Gender { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public Guid PatientId { get; set; }
    public string? Phone { get; set; }
}
