/*
 * PatientIntakeFormDto reads back an intake form sent to a patient, with its template, its answers
 * as JSON text, its dates and an IntakeFormStatus. PatientIntakeFormCreateDto starts a form from a
 * template and can tie it to a booking.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class PatientIntakeFormDto
{
    public DateTime? CompletedDate { get; set; }
    public Guid Id { get; set; }
    public Guid IntakeFormTemplateId { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public string ResponsesJson { get; set; } = string.Empty;
    public DateTime? SentDate { get; set; }
    public IntakeFormStatus Status { get; set; }
    /// <summary>
    /// Gives the enum member's name, or its number for a value that matches no member.
    /// </summary>
    public string StatusName => Status.ToString();
    public string? TemplateName { get; set; }
}

public class PatientIntakeFormCreateDto
{
    public Guid? BookingId { get; set; }
    public Guid IntakeFormTemplateId { get; set; }
    public Guid PatientId { get; set; }
}
