/*
 * Records each export of a resource to a FHIR endpoint with status text, an HTTP status code, any
 * error and a retry count, and describes a request that names the resource type, the id and an
 * optional destination.
 */
namespace ValmeRex.Services.DTOs;

public class FhirExportLogDto
{
    public Guid Id { get; set; }
    public string ResourceType { get; set; } = string.Empty;
    public Guid ResourceId { get; set; }
    public string? FhirResourceId { get; set; }
    public string Status { get; set; } = string.Empty;
    public int? HttpStatusCode { get; set; }
    public DateTime ExportedAt { get; set; }
    public string? ErrorMessage { get; set; }
    public int RetryCount { get; set; }
    public Guid? SourceEntityId { get; set; }
    public string? DestinationEndpoint { get; set; }
    public string StatusName => Status;
}

public class FhirExportRequestDto
{
    public string ResourceType { get; set; } = string.Empty;
    public Guid ResourceId { get; set; }
    public string? DestinationEndpoint { get; set; }
}
