/*
 * Read and create/update shapes for a billable medical service with code, category, duration and
 * price.
 */
namespace ValmeRex.Services.DTOs;

public class MedicalServiceDto
{
    public string Category { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int DurationMinutes { get; set; }
    public Guid Id { get; set; }
    /// <summary>
    /// Defaults to true here, whereas the create/update shape's IsActive defaults to false when a
    /// caller leaves it unset.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public string Name { get; set; } = string.Empty;
    public decimal Price { get; set; }
}

public class MedicalServiceCreateUpdateDto
{
    public string Category { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int DurationMinutes { get; set; }
    public Guid? Id { get; set; }
    public bool IsActive { get; set; }
    public string Name { get; set; } = string.Empty;
    public decimal Price { get; set; }
}
