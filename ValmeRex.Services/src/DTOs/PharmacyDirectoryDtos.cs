/*
 * Two shapes for pharmacy directory entries. PharmacyDirectoryDto is what is read back, and
 * PharmacyDirectoryCreateUpdateDto is the input. The two have the same fields, except that the
 * input's Id is nullable.
 */
namespace ValmeRex.Services.DTOs;

public class PharmacyDirectoryDto
{
    public bool AcceptsElectronic { get; set; }
    public string? Address { get; set; }
    public string? Email { get; set; }
    public Guid Id { get; set; }
    public bool IsActive { get; set; }
    public string PharmacyCode { get; set; } = string.Empty;
    public string PharmacyName { get; set; } = string.Empty;
    public string? Phone { get; set; }
}

public class PharmacyDirectoryCreateUpdateDto
{
    public bool AcceptsElectronic { get; set; }
    public string? Address { get; set; }
    public string? Email { get; set; }
    /// <summary>
    /// Nullable here, unlike PharmacyDirectoryDto.Id, so a request may leave it unset.
    /// </summary>
    public Guid? Id { get; set; }
    public bool IsActive { get; set; }
    public string PharmacyCode { get; set; } = string.Empty;
    public string PharmacyName { get; set; } = string.Empty;
    public string? Phone { get; set; }
}
