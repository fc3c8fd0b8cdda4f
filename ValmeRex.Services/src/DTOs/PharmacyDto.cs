/*
 * Describes a pharmacy record.
 */
namespace ValmeRex.Services.DTOs;

public class PharmacyDto
{
    public string? Address { get; set; }
    public string? Email { get; set; }
    /// <summary>
    /// Fax defaults to an empty string, while Phone and Email default to null.
    /// </summary>
    public string Fax { get; set; } = string.Empty;
    public Guid Id { get; set; }
    /// <summary>
    /// New instances start active unless a caller sets this to false.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public string LicenseNumber { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Phone { get; set; }
    public bool SupportsElectronic { get; set; }
}
