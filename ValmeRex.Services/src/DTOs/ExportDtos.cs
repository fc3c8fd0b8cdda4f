/*
 * Describes an export request by entity type, format, an optional date range and the chosen
 * columns, and its result as file bytes with a name, content type and record count.
 */
namespace ValmeRex.Services.DTOs;

public class ExportRequestDto
{
    public string EntityType { get; set; } = string.Empty;
    public string Format { get; set; } = string.Empty;
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    public List<string> Columns { get; set; } = new();
}

public class ExportResultDto
{
    public byte[] Data { get; set; } = Array.Empty<byte>();
    public string FileName { get; set; } = string.Empty;
    public string ContentType { get; set; } = string.Empty;
    public int RecordCount { get; set; }
}
