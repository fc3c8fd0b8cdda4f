/*
 * One logged outgoing message with its recipient, type, optional template and patient, subject and
 * body, and its timeline from SentAt to DeliveredAt and ReadAt. Status and Type are free strings,
 * and any failure detail sits in ErrorMessage.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CommunicationLogDto
{
    public Guid Id { get; set; }
    public Guid? PatientId { get; set; }
    public string RecipientName { get; set; } = string.Empty;
    public string RecipientContact { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public Guid? TemplateId { get; set; }
    public string? Subject { get; set; }
    public string Body { get; set; } = string.Empty;
    public DateTime SentAt { get; set; }
    public string Status { get; set; } = string.Empty;
    public string? ErrorMessage { get; set; }
    public string? PatientName { get; set; }
    public string? TemplateName { get; set; }
    public DateTime? DeliveredAt { get; set; }
    public DateTime? ReadAt { get; set; }
    public string? SentByUserName { get; set; }
}
