/*
 * Holds secure messaging between patients and staff: a per-patient conversation summary for the
 * staff inbox and the individual messages of a thread.
 */
namespace ValmeRex.Services.DTOs;

/// <summary>
/// The last message of one patient's portal thread and the staff-side unread count.
/// </summary>
public class SecureConversationDto
{
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public string? PatientCode { get; set; }
    public DateTime LastMessageAt { get; set; }
    public string LastMessage { get; set; } = string.Empty;
    /// <summary>
    /// Tells which side wrote LastMessage: the patient when true, staff when false.
    /// </summary>
    public bool LastFromPatient { get; set; }
    public int UnreadCount { get; set; }
}

public class SecureMessageDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    /// <summary>
    /// FromPatient decides which side of the thread a message belongs to; SenderName holds the
    /// display name either way.
    /// </summary>
    public bool FromPatient { get; set; }
    public string SenderName { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    public DateTime SentAt { get; set; }
    /// <summary>
    /// Stays null until the message is read.
    /// </summary>
    public DateTime? ReadAt { get; set; }
}
