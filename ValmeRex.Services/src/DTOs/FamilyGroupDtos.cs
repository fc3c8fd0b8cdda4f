/*
 * Describes a family group with an optional primary contact patient and a list of members. Each
 * member links a patient to a group, with a free-text relationship and an emergency-contact flag.
 * Members are created one by one with their group and patient ids, because the group create shape
 * has no member list.
 */
namespace ValmeRex.Services.DTOs;

public class FamilyGroupDto
{
    public Guid Id { get; set; }
    public string FamilyName { get; set; } = string.Empty;
    public Guid? PrimaryContactPatientId { get; set; }
    public string? PrimaryContactName { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    public List<FamilyMemberDto> Members { get; set; } = new();
}

public class FamilyGroupCreateDto
{
    public string FamilyName { get; set; } = string.Empty;
    public Guid? PrimaryContactPatientId { get; set; }
    public string? Notes { get; set; }
}

public class FamilyMemberDto
{
    public Guid Id { get; set; }
    public Guid FamilyGroupId { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public string Relationship { get; set; } = string.Empty;
    public bool IsEmergencyContact { get; set; }
    public string? Notes { get; set; }
}

public class FamilyMemberCreateDto
{
    public string Relationship { get; set; } = string.Empty;
    public bool IsEmergencyContact { get; set; }
    public string? Notes { get; set; }
    public Guid FamilyGroupId { get; set; }
    public Guid PatientId { get; set; }
}
