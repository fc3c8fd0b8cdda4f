/*
 * One row of a per-category stock summary, with an item count and a total value.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CategoryStockDto
{
    public string Category { get; set; } = string.Empty;
    public int ItemCount { get; set; }
    public decimal TotalValue { get; set; }
}
