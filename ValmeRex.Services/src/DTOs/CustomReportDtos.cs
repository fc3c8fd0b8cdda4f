/*
 * Defines saved custom reports for editing and for display. Each holds a target entity type, with
 * its columns, filters and sort order kept as raw JSON strings that nothing here parses. The
 * display shape adds LastRunDate.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CustomReportCreateUpdateDto
{
    /// <summary>
    /// Nullable, so a request may omit the identifier.
    /// </summary>
    public Guid? Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? EntityType { get; set; }
    public string? ColumnsJson { get; set; }
    public string? FiltersJson { get; set; }
    public string? SortJson { get; set; }
    public string? GroupByField { get; set; }
    public bool IsPublic { get; set; }
}

public class CustomReportDto
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? EntityType { get; set; }
    public Guid Id { get; set; }
    public string? FiltersJson { get; set; }
    public string? SortJson { get; set; }
    public string? ColumnsJson { get; set; }
    public bool IsPublic { get; set; }
    public DateTime? LastRunDate { get; set; }
    public string? GroupByField { get; set; }
}
