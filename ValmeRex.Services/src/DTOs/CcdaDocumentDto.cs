/*
 * Describes one generated CCDA document for a patient: its type, purpose, intended recipient,
 * storage location and size, and whether and when it was transmitted. Display names for the
 * patient and the generating employee sit beside their ids.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CcdaDocumentDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? GeneratedByEmployeeId { get; set; }
    public string? GeneratedByName { get; set; }
    public CcdaDocumentType DocumentType { get; set; }
    public string? DocumentId { get; set; }
    public string? Purpose { get; set; }
    public DateTime GeneratedDate { get; set; }
    public string? RecipientName { get; set; }
    public string? RecipientOrganization { get; set; }
    public string? StoragePath { get; set; }
    public long? FileSizeBytes { get; set; }
    public bool WasTransmitted { get; set; }
    public DateTime? TransmittedDate { get; set; }
    public string? Notes { get; set; }
}
