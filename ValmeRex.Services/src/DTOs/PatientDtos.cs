/*
 * PatientDto is a patient as read back, with blood type and gender names, chronic conditions as
 * ChronicDto items, age and creation date. PatientCreateUpdateDto is the shape that is sent, with
 * ChronicIds in place of the full items and a nullable Id.
 */
namespace ValmeRex.Services.DTOs;

public class PatientDto
{
    public string? Address { get; set; }
    /// <summary>
    /// Age is a stored number and is not computed from BirthDate here, so the two can disagree if
    /// only one is set.
    /// </summary>
    public int Age { get; set; }
    public DateTime BirthDate { get; set; }
    public Guid? BloodTypeId { get; set; }
    public string? BloodTypeName { get; set; }
    public List<ChronicDto> Chronics { get; set; } = new();
    public string Code { get; set; } = string.Empty;
    public DateTime CreateDate { get; set; }
    public Guid? GenderId { get; set; }
    public string? GenderName { get; set; }
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// The three phone fields default to an empty string, never null.
    /// </summary>
    public string Phone01 { get; set; } = string.Empty;
    public string Phone02 { get; set; } = string.Empty;
    public string Phone03 { get; set; } = string.Empty;

    /// <summary>
    /// Second name for Name; read-only.
    /// </summary>
    public string FullName => Name;

    /// <summary>
    /// The first phone number; read-only.
    /// </summary>
    public string Phone => Phone01;
}

public class PatientCreateUpdateDto
{
    public string? Address { get; set; }
    public DateTime BirthDate { get; set; }
    public Guid? BloodTypeId { get; set; }
    /// <summary>
    /// ChronicIds starts as an empty list, so leaving it unset sends no chronic conditions.
    /// </summary>
    public List<Guid> ChronicIds { get; set; } = new();
    public string Code { get; set; } = string.Empty;
    public Guid? GenderId { get; set; }
    public Guid? Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Phone01 { get; set; } = string.Empty;
    public string Phone02 { get; set; } = string.Empty;
    public string Phone03 { get; set; } = string.Empty;
}
