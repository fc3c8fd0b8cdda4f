/*
 * The output of running a report: the column names and the rows, where each row maps a column name
 * to a value that may be null.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CustomReportResultDto
{
    public string ReportName { get; set; } = string.Empty;
    public List<string> Columns { get; set; } = new();
    public List<Dictionary<string, object?>> Rows { get; set; } = new();
    public int TotalRows { get; set; }
}
