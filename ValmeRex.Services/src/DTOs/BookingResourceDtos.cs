/*
 * A bookable resource read back with its type name, and the create and update input for one.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class BookingResourceDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Type { get; set; }
    public string TypeName { get; set; } = string.Empty;
    /// <summary>
    /// PropertiesJson is an opaque JSON string that is not parsed here.
    /// </summary>
    public string? PropertiesJson { get; set; }
    public Guid? BranchId { get; set; }
    public bool IsActive { get; set; }
}

public class BookingResourceCreateUpdateDto
{
    public Guid? Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Type { get; set; }
    public string? PropertiesJson { get; set; }
    public Guid? BranchId { get; set; }
    /// <summary>
    /// IsActive defaults to true on input, while the read shape's IsActive defaults to false.
    /// </summary>
    public bool IsActive { get; set; } = true;
}
