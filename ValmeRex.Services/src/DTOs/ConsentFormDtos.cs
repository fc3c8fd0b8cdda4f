/*
 * Holds two separate shapes of patient consent. The first is template-based: a
 * ConsentFormTemplateDto, a PatientConsentDto with a ConsentStatus, and its create DTO. The second
 * is free-form: ConsentFormDto and ConsentFormCreateDto, which carry a Type string, a grant flag,
 * consent text and revocation fields. The using directive supplies the ConsentStatus enum.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ConsentFormTemplateDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Category { get; set; }
    /// <summary>Rich-text HTML body presented on tablet during consent collection</summary>
    public string ContentHtml { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    public bool RequiresWitness { get; set; }
    /// <summary>
    /// Nullable, so a template may leave its validity period unset.
    /// </summary>
    public int? ValidityDays { get; set; }
}

public class PatientConsentDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public Guid ConsentFormTemplateId { get; set; }
    public string ConsentFormName { get; set; } = string.Empty;
    public string? ConsentFormCategory { get; set; }
    public DateTime ConsentDate { get; set; }
    public DateTime? ExpiryDate { get; set; }
    /// <summary>True when signature image data has been stored</summary>
    public bool HasSignature { get; set; }
    public string? WitnessName { get; set; }
    public ConsentStatus Status { get; set; }
    /// <summary>
    /// StatusName is the enum member's name from ToString, computed on read. A number outside the
    /// defined members comes out as its digits.
    /// </summary>
    public string StatusName => Status.ToString();
    public string? Notes { get; set; }
}

public class PatientConsentCreateDto
{
    public Guid PatientId { get; set; }
    public Guid ConsentFormTemplateId { get; set; }
    public Guid? ExaminationId { get; set; }
    /// <summary>Base64-encoded PNG signature image captured on the tablet</summary>
    public string? SignatureData { get; set; }
    public string? WitnessName { get; set; }
    /// <summary>
    /// Held apart from SignatureData, so the witness signature is stored independently of the
    /// patient's.
    /// </summary>
    public string? WitnessSignatureData { get; set; }
    public string? Notes { get; set; }
}

public class ConsentFormCreateDto
{
    public string? SignatureData { get; set; }
    /// <summary>
    /// False is an ordinary value here, so a declined consent goes through the same create shape as
    /// a granted one.
    /// </summary>
    public bool IsGranted { get; set; }
    public string? WitnessName { get; set; }
    public string? SignedByName { get; set; }
    public Guid PatientId { get; set; }
    public string Type { get; set; } = string.Empty;
    /// <summary>
    /// Unlike PatientConsentCreateDto, the template link is optional. ConsentText can carry the
    /// wording when no template is referenced.
    /// </summary>
    public Guid? ConsentTemplateId { get; set; }
    public Guid? ExaminationId { get; set; }
    public string? SignerRelationship { get; set; }
    public Guid? ObtainedByEmployeeId { get; set; }
    public string? Notes { get; set; }
    public string? ConsentText { get; set; }
}

public class ConsentFormDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public string Type { get; set; } = string.Empty;
    public Guid? ConsentTemplateId { get; set; }
    public Guid? ExaminationId { get; set; }
    public string? ConsentText { get; set; }
    public bool IsGranted { get; set; }
    public DateTime ConsentDate { get; set; }
    public string? SignatureData { get; set; }
    public string? SignedByName { get; set; }
    public string? SignerRelationship { get; set; }
    public string? WitnessName { get; set; }
    /// <summary>
    /// The output pairs the employee id with a resolved ObtainedByName, which the create DTO does
    /// not carry.
    /// </summary>
    public Guid? ObtainedByEmployeeId { get; set; }
    public string? ObtainedByName { get; set; }
    public DateTime? ExpiryDate { get; set; }
    /// <summary>
    /// IsRevoked and RevokedDate are separate properties, and nothing here keeps them consistent.
    /// </summary>
    public bool IsRevoked { get; set; }
    public DateTime? RevokedDate { get; set; }
    public string? Notes { get; set; }
}
