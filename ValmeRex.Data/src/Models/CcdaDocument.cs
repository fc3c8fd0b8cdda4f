/*
 * Records a C-CDA document generated for a patient, with its type, id, recipient, storage path,
 * size and whether and when it was transmitted.
 */
namespace ValmeRex.Data.Models;

public class CcdaDocument : BaseEntity
{
    public Patient Patient { get; set; } = null!;
    public Guid PatientId { get; set; }
    public Guid? GeneratedByEmployeeId { get; set; }
    public CcdaDocumentType DocumentType { get; set; }
    public string DocumentId { get; set; } = string.Empty;
    public string? Purpose { get; set; }
    public DateTime GeneratedDate { get; set; }
    public string? RecipientName { get; set; }
    public string? RecipientOrganization { get; set; }
    public string? StoragePath { get; set; }
    public string? Notes { get; set; }
    public Employee? GeneratedByEmployee { get; set; }
    /// <summary>
    /// A nullable long, so the size can be unknown or exceed 2 GB.
    /// </summary>
    public long? FileSizeBytes { get; set; }
    public bool WasTransmitted { get; set; }
    /// <summary>
    /// Set separately from WasTransmitted.
    /// </summary>
    public DateTime? TransmittedDate { get; set; }
}
