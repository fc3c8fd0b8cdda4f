/*
 * Message from one sender to one recipient, who are identified by string IDs with their display
 * names stored alongside, optionally about a patient, with priority, status and read and archive
 * state.
 */
namespace ValmeRex.Data.Models
{
    public class SecureMessage : BaseEntity
    {
        public string SenderId { get; set; } = null!;
        public string SenderName { get; set; } = string.Empty;
        public string RecipientId { get; set; } = null!;
        public string RecipientName { get; set; } = string.Empty;
        public Guid? PatientId { get; set; }
        public string Subject { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;
        public MessagePriority Priority { get; set; }
        public MessageStatus Status { get; set; }
        public DateTime SentAt { get; set; }
        /// <summary>
        /// Null until a read time is recorded.
        /// </summary>
        public DateTime? ReadAt { get; set; }
        public Guid? ParentMessageId { get; set; }
        public bool IsArchived { get; set; }

        public Patient? Patient { get; set; }
        /// <summary>
        /// This self-reference, keyed by ParentMessageId, links a message to an earlier
        /// SecureMessage, so that messages can form chains.
        /// </summary>
        public SecureMessage? ParentMessage { get; set; }
    }
}
