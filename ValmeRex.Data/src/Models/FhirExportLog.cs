namespace ValmeRex.Data.Models;

public class FhirExportLog : BaseEntity
{
    /// <summary>
    /// The FHIR resource type name, e.g. "Patient" or "Bundle".
    /// </summary>
    public string ResourceType { get; set; } = string.Empty;
    public Guid ResourceId { get; set; }
    public Guid? SourceEntityId { get; set; }
    public string? FhirResourceId { get; set; }
    public string? FhirJson { get; set; }
    public string? DestinationEndpoint { get; set; }
    /// <summary>
    /// The FhirExportStatus member name.
    /// </summary>
    public string Status { get; set; } = string.Empty;
    public DateTime ExportedAt { get; set; }
    public string? ErrorMessage { get; set; }
    public int? HttpStatusCode { get; set; }
    public string? RequestPayload { get; set; }
    public string? ResponsePayload { get; set; }
    public int RetryCount { get; set; }
}
