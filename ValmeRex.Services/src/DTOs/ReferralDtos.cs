/*
 * Two referral models. ReferralDto carries enums as member-name strings and adds external doctor,
 * diagnosis, feedback and examination link, while ReferralStatisticsDto totals counts with
 * per-specialty and per-month rows. ReferralRecordDto and its create/update shape use the
 * ReferralDirection and ReferralStatus enums directly, with computed name properties and an
 * IsUrgent flag in place of a priority.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ReferralDto
{
    public Guid Id { get; set; }
    public string ReferralNumber { get; set; } = string.Empty;
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public string? PatientPhone { get; set; }
    public Guid? ReferringDoctorId { get; set; }
    public string? ReferringDoctorName { get; set; }
    /// <summary>ReferralDirection member name.</summary>
    public string Direction { get; set; } = string.Empty;
    /// <summary>
    /// The external doctor, clinic and contact are optional text, so an internal referral can leave
    /// them empty.
    /// </summary>
    public string? ExternalDoctorName { get; set; }
    public string? ExternalClinicName { get; set; }
    public string? ExternalContact { get; set; }
    public string? Specialty { get; set; }
    public DateTime ReferralDate { get; set; }
    /// <summary>
    /// Nullable, while ReferralDate is required.
    /// </summary>
    public DateTime? ExpiryDate { get; set; }
    public string Reason { get; set; } = string.Empty;
    public string? ClinicalNotes { get; set; }
    public string? Diagnosis { get; set; }
    /// <summary>Priority member name.</summary>
    public string Priority { get; set; } = string.Empty;
    /// <summary>ReferralStatus member name.</summary>
    public string Status { get; set; } = string.Empty;
    /// <summary>
    /// The appointment and feedback fields are nullable, so a referral can be returned before they
    /// are known.
    /// </summary>
    public DateTime? AppointmentDate { get; set; }
    public string? Feedback { get; set; }
    public DateTime? FeedbackDate { get; set; }
    public Guid? ExaminationId { get; set; }
}

public class ReferralStatisticsDto
{
    public int TotalReferrals { get; set; }
    public int OutgoingReferrals { get; set; }
    public int IncomingReferrals { get; set; }
    public int PendingReferrals { get; set; }
    public int CompletedReferrals { get; set; }
    /// <summary>
    /// Both breakdown lists start empty, so a period with no referrals gives empty lists, not null.
    /// </summary>
    public List<SpecialtyReferralSummary> BySpecialty { get; set; } = new();
    public List<MonthlyReferralSummary> MonthlyTrend { get; set; } = new();
}

public class SpecialtyReferralSummary
{
    public string Specialty { get; set; } = string.Empty;
    public int Count { get; set; }
}

public class MonthlyReferralSummary
{
    /// <summary>
    /// Plain text, so its format is set by whoever builds the summary.
    /// </summary>
    public string Month { get; set; } = string.Empty;
    public int Outgoing { get; set; }
    public int Incoming { get; set; }
}

public class ReferralRecordDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public ReferralDirection Direction { get; set; }
    /// <summary>
    /// Computed from Direction on each read; StatusName works the same way from Status.
    /// </summary>
    public string DirectionName => Direction.ToString();
    public ReferralStatus Status { get; set; }
    public string StatusName => Status.ToString();
    public string? ReferredToProvider { get; set; }
    public string? ReferredToSpecialty { get; set; }
    public string? Reason { get; set; }
    public DateTime ReferralDate { get; set; }
    public DateTime? AppointmentDate { get; set; }
    public bool IsUrgent { get; set; }
}

public class ReferralRecordCreateUpdateDto
{
    /// <summary>
    /// Nullable, unlike ReferralRecordDto.Id, so a request may leave it unset.
    /// </summary>
    public Guid? Id { get; set; }
    public Guid PatientId { get; set; }
    public ReferralDirection Direction { get; set; }
    public ReferralStatus Status { get; set; }
    /// <summary>
    /// ReferredFromProvider, ClinicalNotes and InsuranceAuthNumber are accepted on input but not
    /// returned by ReferralRecordDto.
    /// </summary>
    public string? ReferredFromProvider { get; set; }
    public string? ReferredToProvider { get; set; }
    public string? ReferredToSpecialty { get; set; }
    public string? Reason { get; set; }
    public string? ClinicalNotes { get; set; }
    public DateTime ReferralDate { get; set; }
    public DateTime? AppointmentDate { get; set; }
    public bool IsUrgent { get; set; }
    public string? InsuranceAuthNumber { get; set; }
}
