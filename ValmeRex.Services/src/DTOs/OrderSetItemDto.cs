/*
 * Holds one line of an order set: its order code, ServiceOrderCategory, default priority and
 * instructions, whether it is optional, and its place in the list.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class OrderSetItemDto
{
    public ServiceOrderCategory Category { get; set; }
    public string? DefaultInstructions { get; set; }
    public string DefaultPriority { get; set; } = string.Empty;
    public string? Description { get; set; }
    public Guid Id { get; set; }
    public bool IsOptional { get; set; }
    public string OrderCode { get; set; } = string.Empty;
    public Guid OrderSetId { get; set; }
    /// <summary>
    /// SortOrder gives the position, and nothing here makes it unique.
    /// </summary>
    public int SortOrder { get; set; }
}
