/*
 * Tracks one item sent to a dental lab for a patient, from sending through receipt and fitting,
 * with its cost and status.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class LabCaseDto
{
    public Guid? Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public string? PatientPhone { get; set; }
    public Guid? DoctorEmployeeId { get; set; }
    public string? DoctorName { get; set; }
    public Guid? DentalLabId { get; set; }
    public string? LabName { get; set; }
    /// <summary>Free-text tooth number(s), e.g. "14" or "14,15".</summary>
    public string? Teeth { get; set; }
    public LabCaseType CaseType { get; set; }
    public string? Material { get; set; }
    public string? Shade { get; set; }
    public DateTime? SentDate { get; set; }
    public DateTime? DueDate { get; set; }
    public DateTime? ReceivedDate { get; set; }
    public DateTime? FittedDate { get; set; }
    public LabCaseStatus Status { get; set; }
    public decimal LabCost { get; set; }
    public string? Notes { get; set; }

    /// <summary>
    /// A case is overdue only while it is Sent, InLab or Received and its due date falls before
    /// today. For example, an InLab case due yesterday is overdue, while a case in any other status
    /// never is.
    /// </summary>
    public bool IsOverdue => Status is LabCaseStatus.Sent or LabCaseStatus.InLab or LabCaseStatus.Received
        && DueDate.HasValue && DueDate.Value.Date < DateTime.Today;
}
