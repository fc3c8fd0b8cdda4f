/*
 * Tracks imports of external results from a typed source, with status, record totals and any
 * error. The create shape carries the result data as a JSON string plus notes, and the read shape
 * returns neither. ImportedRecords exists only on the read side.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ExternalResultImportDto
{
    public Guid Id { get; set; }
    public Guid? PatientId { get; set; }
    public ImportSourceType SourceType { get; set; }
    public string SourceName { get; set; } = string.Empty;
    public string? FileName { get; set; }
    public ImportStatus Status { get; set; }
    public DateTime ImportDate { get; set; }
    public string? ResultType { get; set; }
    public int TotalRecords { get; set; }
    public int ImportedRecords { get; set; }
    public string? ErrorMessage { get; set; }
}

public class ExternalResultImportCreateDto
{
    public Guid? PatientId { get; set; }
    public ImportSourceType SourceType { get; set; }
    public string SourceName { get; set; } = string.Empty;
    public string? FileName { get; set; }
    public string? ResultType { get; set; }
    public string? ResultDataJson { get; set; }
    public int TotalRecords { get; set; }
    public string? Notes { get; set; }
}
