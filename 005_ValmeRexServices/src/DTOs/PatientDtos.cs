namespace ValmeRex.Services.DTOs;

public class PatientDto
{
    public string? Address { get; set; }
    public int Age { get; set; }
    public DateTime BirthDate { get; set; }
    public Guid? BloodTypeId { get; set; }
    public string? BloodTypeName { get; set; }
    public string? Chronics { get; set; }
    public string Code { get; set; } = string.Empty;
    public DateTime CreateDate { get; set; }
    public Guid? GenderId { get; set; }
    public string? GenderName { get; set; }
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Phone01 { get; set; } = string.Empty;
    public string Phone02 { get; set; } = string.Empty;
    public string Phone03 { get; set; } = string.Empty;
}

public class PatientCreateUpdateDto
{
    public string? Address { get; set; }
    public DateTime BirthDate { get; set; }
    public Guid? BloodTypeId { get; set; }
    public string? ChronicIds { get; set; }
    public string Code { get; set; } = string.Empty;
    public Guid? GenderId { get; set; }
    public Guid? Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Phone01 { get; set; } = string.Empty;
    public string Phone02 { get; set; } = string.Empty;
    public string Phone03 { get; set; } = string.Empty;
}
