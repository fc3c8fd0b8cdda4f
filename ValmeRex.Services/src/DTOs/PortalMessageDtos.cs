/*
 * A message in the portal thread of one PatientPortalAccountId. The create shape leaves out Id,
 * CreatedAt and IsRead, so a caller supplies none of these.
 */
namespace ValmeRex.Services.DTOs;

public class PortalMessageDto
{
    public string Body { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public Guid Id { get; set; }
    /// <summary>
    /// True when the patient wrote the message; on create, the caller sets it explicitly.
    /// </summary>
    public bool IsFromPatient { get; set; }
    public bool IsRead { get; set; }
    public Guid PatientPortalAccountId { get; set; }
    public string Subject { get; set; } = string.Empty;
}

public class PortalMessageCreateDto
{
    public string Body { get; set; } = string.Empty;
    public bool IsFromPatient { get; set; }
    public Guid PatientPortalAccountId { get; set; }
    public string Subject { get; set; } = string.Empty;
}
