/*
 * One Direct message, marked incoming or outgoing by IsIncoming. It holds sender and recipient
 * addresses, optional sender-employee and patient links, the subject and body, status, sent and
 * read dates, and an optional attachment path.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class DirectMessageDto
{
    public Guid Id { get; set; }
    public Guid? SenderEmployeeId { get; set; }
    public string? SenderName { get; set; }
    public string SenderAddress { get; set; } = string.Empty;
    public Guid? PatientId { get; set; }
    public string? PatientName { get; set; }
    public string RecipientAddress { get; set; } = string.Empty;
    public string? RecipientName { get; set; }
    public DirectMessageStatus Status { get; set; }
    public DateTime? SentDate { get; set; }
    public DateTime? ReadDate { get; set; }
    public string Subject { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    public bool IsIncoming { get; set; }
    public string? AttachmentPath { get; set; }
    public string? Notes { get; set; }
}
