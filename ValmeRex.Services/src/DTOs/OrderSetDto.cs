/*
 * Holds a named set of orders for one condition and specialty, with its items.
 */
namespace ValmeRex.Services.DTOs;

public class OrderSetDto
{
    public string ConditionCode { get; set; } = string.Empty;
    public string ConditionName { get; set; } = string.Empty;
    public string? Description { get; set; }
    public Guid Id { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// ItemCount is its own field and is not derived from Items here.
    /// </summary>
    public int ItemCount { get; set; }
    public List<OrderSetItemDto> Items { get; set; } = new();
    public string Name { get; set; } = string.Empty;
    public string Specialty { get; set; } = string.Empty;
}
