/*
 * Holds a recall reminder for a patient: the due date, contact method, number of attempts, when it
 * was sent and a RecallStatus, with StatusName giving the enum member's name.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class PatientRecallDto
{
    public int AttemptCount { get; set; }
    public string ContactMethod { get; set; } = string.Empty;
    public DateTime DueDate { get; set; }
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public DateTime? SentDate { get; set; }
    public RecallStatus Status { get; set; }
    public string StatusName => Status.ToString();
}
