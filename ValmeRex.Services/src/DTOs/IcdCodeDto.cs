/*
 * Read shape of a diagnosis code entry; string fields default to empty, while Category and
 * ParentCode may be null.
 */
namespace ValmeRex.Services.DTOs;

public class IcdCodeDto
{
    public Guid Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string IcdVersion { get; set; } = string.Empty;
    public string? Category { get; set; }
    public string? ParentCode { get; set; }
    public bool IsActive { get; set; }
}
