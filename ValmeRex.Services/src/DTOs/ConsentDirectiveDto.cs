using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ConsentDirectiveDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public ConsentDirectiveStatus Status { get; set; }
    public ConsentDirectiveType ConsentType { get; set; }
    public string? Scope { get; set; }
    public string? PolicyUri { get; set; }
    /// <summary>
    /// ProvisionStart is always set; ProvisionEnd is nullable, so a provision can have no end date.
    /// </summary>
    public DateTime ProvisionStart { get; set; }
    public DateTime? ProvisionEnd { get; set; }
    /// <summary>True for a consent that allows sharing; false for a prohibition.</summary>
    public bool IsPermit { get; set; }
    /// <summary>Comma-separated FHIR resource types the consent covers.</summary>
    public string? DataCategory { get; set; }
    public string? Purpose { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    public List<ConsentDirectiveActorDto> Actors { get; set; } = new();
}
