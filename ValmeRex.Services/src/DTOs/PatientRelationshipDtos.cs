/*
 * PatientRelationshipDto links a patient to a related patient, with the type as a number and as a
 * name, and a primary-guardian flag. PatientRelationshipCreateUpdateDto sends the same link with
 * an optional Id.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class PatientRelationshipDto
{
    public Guid Id { get; set; }
    public bool IsPrimaryGuardian { get; set; }
    public string? Notes { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public Guid RelatedPatientId { get; set; }
    public string RelatedPatientName { get; set; } = string.Empty;
    /// <summary>
    /// RelationshipType is a plain int, and RelationshipTypeName is a separate field that this
    /// class does not derive from it.
    /// </summary>
    public int RelationshipType { get; set; }
    public string RelationshipTypeName { get; set; } = string.Empty;
}

public class PatientRelationshipCreateUpdateDto
{
    public Guid? Id { get; set; }
    public bool IsPrimaryGuardian { get; set; }
    public string? Notes { get; set; }
    public Guid PatientId { get; set; }
    public Guid RelatedPatientId { get; set; }
    public int RelationshipType { get; set; }
}
