/*
 * A dental lab's name and contact details; new instances start active.
 */
namespace ValmeRex.Services.DTOs;

public class DentalLabDto
{
    public Guid? Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? ContactName { get; set; }
    public string? Phone { get; set; }
    public bool IsActive { get; set; } = true;
    public string? Notes { get; set; }
}
