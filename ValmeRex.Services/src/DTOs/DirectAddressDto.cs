/*
 * A Direct messaging address with its display name, an optional linked employee, organization,
 * specialty and certificate thumbprint, plus an active flag.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class DirectAddressDto
{
    public Guid Id { get; set; }
    public string DirectEmailAddress { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public Guid? EmployeeId { get; set; }
    public string? EmployeeName { get; set; }
    public string? Organization { get; set; }
    public string? Specialty { get; set; }
    public string? CertificateThumbprint { get; set; }
    public bool IsActive { get; set; }
}
