/*
 * Saves a report definition: the target entity type, columns, filters and sort order, each kept as
 * JSON text. It also holds an optional group-by field and a public flag.
 */
namespace ValmeRex.Data.Models;

public class CustomReport : NamedEntity
{
    public string? Description { get; set; }
    public string? EntityType { get; set; }
    public string? ColumnsJson { get; set; }
    public string? FiltersJson { get; set; }
    public string? SortJson { get; set; }
    public string? GroupByField { get; set; }
    public bool IsPublic { get; set; }
    /// <summary>
    /// LastRunDate is null on a new report.
    /// </summary>
    public DateTime? LastRunDate { get; set; }
}
