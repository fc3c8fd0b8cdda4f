/*
 * Plain data-transfer types for the management features: population cohorts and metrics,
 * prediction models, prescription templates, purchasing approvals, quality measures, follow-ups
 * and recalls, retention, research, social-determinant screening, service orders, shift handovers
 * and clinic subscriptions. Almost all members are auto-properties with no validation, so any rule
 * about their values is kept by whatever code fills them. The only members with logic are
 * read-only computed properties, which are a rounded conversion percentage and enum names rendered
 * as text, and alias properties that read and write another property's storage. Collection
 * properties start as empty lists, and non-nullable strings start as empty strings or fixed
 * defaults.
 */
namespace ValmeRex.Services.DTOs;

public class PopulationCohortDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? CriteriaJson { get; set; }
    public bool IsActive { get; set; }
    public DateTime CreatedDate { get; set; }
    /// <summary>
    /// MemberCount is a plain settable number. Nothing in this class counts members, so it can
    /// disagree with the actual CohortMemberDto rows unless the code filling it keeps them in step.
    /// </summary>
    public int MemberCount { get; set; }
}

public class CohortMemberDto
{
    public Guid Id { get; set; }
    public Guid PopulationCohortId { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public DateTime EnrolledDate { get; set; }
    /// <summary>
    /// ExitedDate and IsActive are independent fields, and this class does not tie one to the
    /// other.
    /// </summary>
    public DateTime? ExitedDate { get; set; }
    public bool IsActive { get; set; }
}

public class PopulationMetricDto
{
    public Guid Id { get; set; }
    /// <summary>
    /// The cohort link is nullable, so a metric can exist without belonging to any cohort.
    /// </summary>
    public Guid? PopulationCohortId { get; set; }
    public string? CohortName { get; set; }
    public string MetricName { get; set; } = string.Empty;
    public string? MetricCategory { get; set; }
    public decimal MetricValue { get; set; }
    public string? Unit { get; set; }
    public DateTime MeasuredDate { get; set; }
    public int? SampleSize { get; set; }
    public string? Notes { get; set; }
}

public class PredictionModelDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? ModelType { get; set; }
    public string? Version { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// Accuracy, Precision and Recall are nullable decimals, so an unscored model can carry null
    /// rather than zero. The class sets no scale or range for them.
    /// </summary>
    public decimal? Accuracy { get; set; }
    public decimal? Precision { get; set; }
    public decimal? Recall { get; set; }
    public string? Features { get; set; }
    public string? ModelPath { get; set; }
    public DateTime TrainedDate { get; set; }
}

public class PredictionResultDto
{
    public Guid Id { get; set; }
    public Guid PredictionModelId { get; set; }
    public string? PredictionModelName { get; set; }
    public Guid? PatientId { get; set; }
    public string? PatientName { get; set; }
    public string PredictionType { get; set; } = string.Empty;
    /// <summary>
    /// PredictedProbability is a bare decimal, and no 0–1 or 0–100 range is enforced here.
    /// </summary>
    public decimal PredictedProbability { get; set; }
    public string? RiskLevel { get; set; }
    public string? FeatureValuesJson { get; set; }
    public DateTime PredictionDate { get; set; }
    /// <summary>
    /// Because this is nullable, it separates "no known outcome" (null) from a recorded true or
    /// false.
    /// </summary>
    public bool? ActualOutcome { get; set; }
}

public class PrescriptionTemplateDto
{
    /// <summary>
    /// Id is nullable here, unlike the Guid Ids of the other DTOs, so a template can be carried
    /// without one.
    /// </summary>
    public Guid? Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool IsPersonal { get; set; }
    /// <summary>
    /// Items starts as an empty list, so callers can add to it without a null check. Only an
    /// explicit null assignment makes it null.
    /// </summary>
    public List<PrescriptionTemplateItemDto> Items { get; set; } = new();
}

public class PrescriptionTemplateItemDto
{
    public Guid MedicationId { get; set; }
    public string? MedicationName { get; set; }
    public Guid? MedicationUsageId { get; set; }
    public string? MedicationUsageName { get; set; }
    /// <summary>
    /// Duration is a bare int, and this class enforces no unit or range for it.
    /// </summary>
    public int Duration { get; set; }
    public string? Notes { get; set; }
}

public class PurchaseApprovalDto
{
    public Guid Id { get; set; }
    public Guid PurchaseRequisitionId { get; set; }
    public Guid ApproverEmployeeId { get; set; }
    public string? ApproverName { get; set; }
    /// <summary>
    /// Typed with the data-layer enum, so renaming or renumbering PurchaseApprovalDecision changes
    /// this DTO's contract too. The same applies to the other ValmeRex.Data.Models enums in this
    /// file.
    /// </summary>
    public ValmeRex.Data.Models.PurchaseApprovalDecision Decision { get; set; }
    public string? Comments { get; set; }
    public DateTime? DecisionDate { get; set; }
    /// <summary>
    /// ApprovalOrder is a plain int. Nothing here sorts Approvals by it or rejects two approvals
    /// with the same order.
    /// </summary>
    public int ApprovalOrder { get; set; }
}

public class PurchaseRequisitionDto
{
    public Guid Id { get; set; }
    public string RequisitionNumber { get; set; } = string.Empty;
    public Guid RequestedByEmployeeId { get; set; }
    public string? RequestedByName { get; set; }
    public ValmeRex.Data.Models.PurchaseRequisitionStatus Status { get; set; }
    public string? Department { get; set; }
    public string? Justification { get; set; }
    /// <summary>
    /// EstimatedTotal is stored as given. It is not summed from anything in this class.
    /// </summary>
    public decimal EstimatedTotal { get; set; }
    public DateTime? RequestedDate { get; set; }
    public DateTime? RequiredByDate { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Approvals starts empty, so a requisition with no approvals serialises as an empty list
    /// rather than null.
    /// </summary>
    public List<PurchaseApprovalDto> Approvals { get; set; } = new();
}

public class QualityMeasureDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? MeasureCode { get; set; }
    public string? Description { get; set; }
    public string? Category { get; set; }
    public string? NumeratorDescription { get; set; }
    public string? DenominatorDescription { get; set; }
    public string? ExclusionCriteria { get; set; }
    public decimal? TargetPercentage { get; set; }
    public string? CqlExpression { get; set; }
    /// <summary>
    /// Both ends of the effective window are nullable, and nothing here checks that EffectiveFrom
    /// precedes EffectiveTo.
    /// </summary>
    public DateTime? EffectiveFrom { get; set; }
    public DateTime? EffectiveTo { get; set; }
    public bool IsActive { get; set; }
}

public class QualityMeasureReportDto
{
    public Guid Id { get; set; }
    public Guid QualityMeasureId { get; set; }
    public string? QualityMeasureName { get; set; }
    public DateTime ReportingPeriodStart { get; set; }
    public DateTime ReportingPeriodEnd { get; set; }
    public int Numerator { get; set; }
    public int Denominator { get; set; }
    public int Exclusions { get; set; }
    /// <summary>
    /// PerformanceRate is stored as given. This class does not compute it from Numerator,
    /// Denominator and Exclusions, so the four values can disagree.
    /// </summary>
    public decimal PerformanceRate { get; set; }
    public DateTime CalculatedDate { get; set; }
    public string? Notes { get; set; }
}

/// <summary>"Follow-up due" zone row shared by the dashboard and the follow-up
/// list page, so both are fed by one query. It carries the phone plus everything
/// a follow-up WhatsApp message template might use.</summary>
public class FollowUpDueDto
{
    public Guid ExaminationId { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public string? Phone { get; set; }
    public string? InternationalPhone { get; set; }
    public DateTime VisitDate { get; set; }
    public int FollowUpDays { get; set; }
    /// <summary>
    /// DueDate is stored separately. Nothing here keeps it equal to VisitDate plus FollowUpDays.
    /// </summary>
    public DateTime DueDate { get; set; }
    public Guid? DoctorEmployeeId { get; set; }
    public string? DoctorName { get; set; }
}

public class RecallDueDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    /// <summary>Campaign this recall belongs to, for the manual-send picker.</summary>
    public string CampaignName { get; set; } = string.Empty;
    public string? Phone { get; set; }
    /// <summary>The patient's own E.164-normalised phone, for sending the WhatsApp recall.</summary>
    public string? InternationalPhone { get; set; }
    public DateTime DueDate { get; set; }
    public DateTime? LastVisit { get; set; }
    public ValmeRex.Data.Models.RecallStatus Status { get; set; }
    /// <summary>
    /// SentDate and ContactMethod are independent of Status in this class, so a caller must not
    /// assume one implies the other.
    /// </summary>
    public DateTime? SentDate { get; set; }
    public string? ContactMethod { get; set; }
}

/// <summary>Result of a recall run: how many recalls the campaigns queued
/// (<see cref="Created"/>) and how many the provider accepted
/// (<see cref="Sent"/>). Non-phone channels — portal, WhatsApp — still queue a
/// recall that is actioned at the front desk, so <see cref="Created"/> counts
/// those too while <see cref="Sent"/> counts SMS acceptances only.</summary>
public class RecallRunResultDto
{
    public int Created { get; set; }
    public int Sent { get; set; }
}

/// <summary>"Patients lost/retained" zone of the KPI dashboard. A patient is
/// lapsed when their last visit is older than the campaign's
/// RecallIntervalMonths; recall outcomes summarise how many recalls resulted
/// in a booked appointment versus being sent (see IRetentionService).</summary>
public class RetentionDto
{
    public int ActivePatients { get; set; }
    public int LapsedPatients { get; set; }
    public int RecallsSent { get; set; }
    public int RecallsBooked { get; set; }
    /// <summary>Recalls that resulted in a booking, as a percentage of all
    /// recalls sent in the window; 0 when none were sent.</summary>
    public decimal ConversionPercent => RecallsSent == 0
        ? 0
        : Math.Round(100m * RecallsBooked / RecallsSent, 1);
    /// <summary>Active bulk-SMS provider name, or null when SMS is off.</summary>
    public string? SmsProvider { get; set; }
}

public class ResearchStudyDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? StudyIdentifier { get; set; }
    public string? ProtocolNumber { get; set; }
    public Guid? PrincipalInvestigatorId { get; set; }
    public string? PrincipalInvestigatorName { get; set; }
    public string? SponsorName { get; set; }
    public string? IrbApprovalNumber { get; set; }
    public string? Description { get; set; }
    public ValmeRex.Data.Models.ResearchStudyStatus Status { get; set; }
    public string? Phase { get; set; }
    public string? Category { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public int? TargetEnrollment { get; set; }
    /// <summary>
    /// CurrentEnrollment and SubjectCount are separate settable numbers. Nothing here derives
    /// either one from the other or from TargetEnrollment.
    /// </summary>
    public int CurrentEnrollment { get; set; }
    public string? EligibilityCriteria { get; set; }
    public string? InclusionCriteria { get; set; }
    public string? ExclusionCriteria { get; set; }
    public string? Protocol { get; set; }
    public string? Notes { get; set; }
    public int SubjectCount { get; set; }
}

public class ResearchSubjectDto
{
    public Guid Id { get; set; }
    public Guid ResearchStudyId { get; set; }
    public string? ResearchStudyName { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public ValmeRex.Data.Models.ResearchSubjectStatus Status { get; set; }
    public string? SubjectNumber { get; set; }
    /// <summary>
    /// Enrolment, consent and withdrawal dates are each nullable and unchecked against Status or
    /// against each other.
    /// </summary>
    public DateTime? EnrolledDate { get; set; }
    public DateTime? ConsentDate { get; set; }
    public DateTime? WithdrawnDate { get; set; }
    public string? WithdrawalReason { get; set; }
    public string? StudyArm { get; set; }
    public string? Notes { get; set; }
}

public class ResourceUtilizationLogDto
{
    public Guid Id { get; set; }
    public string ResourceType { get; set; } = string.Empty;
    public Guid? RoomId { get; set; }
    public string? RoomName { get; set; }
    public string ResourceName { get; set; } = string.Empty;
    public DateTime PeriodStart { get; set; }
    public DateTime? PeriodEnd { get; set; }
    /// <summary>
    /// UtilizationPercent is nullable and is not computed here from BookedSlots and AvailableSlots.
    /// </summary>
    public decimal? UtilizationPercent { get; set; }
    public int BookedSlots { get; set; }
    public int AvailableSlots { get; set; }
    public string? UsedByEmployeeName { get; set; }
    public string? Notes { get; set; }
}

public class SdohReferralDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid SdohScreeningId { get; set; }
    public string NeedCategory { get; set; } = string.Empty;
    public string ReferredToOrganization { get; set; } = string.Empty;
    public string? ReferredToContact { get; set; }
    public ValmeRex.Data.Models.SdohReferralStatus Status { get; set; }
    public DateTime ReferralDate { get; set; }
    public DateTime? CompletedDate { get; set; }
    public string? Outcome { get; set; }
    public string? Notes { get; set; }
}

public class SdohScreeningDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? ScreenedByEmployeeId { get; set; }
    public string? ScreenedByName { get; set; }
    public DateTime ScreeningDate { get; set; }
    public string ScreeningTool { get; set; } = string.Empty;
    public ValmeRex.Data.Models.SdohDomain Domain { get; set; }
    /// <summary>
    /// Enum.ToString returns the member name, or the number as text when the value matches no
    /// defined member. The name is recomputed on each read and has no setter, so it cannot be
    /// written through this property.
    /// </summary>
    public string DomainName => Domain.ToString();
    public ValmeRex.Data.Models.SdohRiskLevel RiskLevel { get; set; }
    /// <summary>
    /// Same rule as DomainName, applied to RiskLevel.
    /// </summary>
    public string RiskLevelName => RiskLevel.ToString();
    public string? Response { get; set; }
    public string? ResponsesJson { get; set; }
    public decimal? TotalScore { get; set; }
    public string? IdentifiedNeeds { get; set; }
    public string? InterventionNotes { get; set; }
    public bool IsResolved { get; set; }
    public string? Notes { get; set; }
}

public class SocialDeterminantDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Category { get; set; }
    public string? Description { get; set; }
    public string? SnomedCode { get; set; }
    public bool IsActive { get; set; }
}

public class ServiceOrderDto
{
    public Guid Id { get; set; }
    public string OrderNumber { get; set; } = string.Empty;
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid RequestedByEmployeeId { get; set; }
    public string? RequestedByName { get; set; }
    public Guid? PerformerEmployeeId { get; set; }
    public string? PerformerName { get; set; }
    public ValmeRex.Data.Models.ServiceOrderCategory Category { get; set; }
    public ValmeRex.Data.Models.ServiceOrderStatus Status { get; set; }
    public ValmeRex.Data.Models.ServiceOrderPriority Priority { get; set; }
    public string? OrderCode { get; set; }
    public string? OrderDescription { get; set; }
    public string? ReasonCode { get; set; }
    public string? ReasonDescription { get; set; }
    public DateTime OrderDate { get; set; }
    public DateTime? ScheduledDate { get; set; }
    public DateTime? CompletedDate { get; set; }
    public string? ClinicalNotes { get; set; }
    /// <summary>
    /// Notes is an alias of ClinicalNotes: both names read and write one value. A serializer
    /// therefore writes the text twice, and when reading, whichever of the two it assigns last
    /// wins.
    /// </summary>
    public string? Notes
    {
        get => ClinicalNotes;
        set => ClinicalNotes = value;
    }
    public string? ResultSummary { get; set; }
}

public class HandoverItemDto
{
    public Guid Id { get; set; }
    public Guid ShiftHandoverId { get; set; }
    /// <summary>
    /// PatientId is nullable, so a handover item need not concern a particular patient.
    /// </summary>
    public Guid? PatientId { get; set; }
    public string? PatientName { get; set; }
    public string Category { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// Priority is free text defaulting to "Normal". PriorityName just returns it, so the two can
    /// never differ.
    /// </summary>
    public string Priority { get; set; } = "Normal";
    public string PriorityName => Priority;
    public string? ActionRequired { get; set; }
    public bool IsCompleted { get; set; }
}

public class ShiftHandoverDto
{
    public Guid Id { get; set; }
    public Guid FromEmployeeId { get; set; }
    public string? FromEmployeeName { get; set; }
    /// <summary>
    /// OutgoingStaffName aliases FromEmployeeName, and setting either one changes both.
    /// </summary>
    public string? OutgoingStaffName
    {
        get => FromEmployeeName;
        set => FromEmployeeName = value;
    }
    public Guid ToEmployeeId { get; set; }
    public string? ToEmployeeName { get; set; }
    /// <summary>
    /// IncomingStaffName aliases ToEmployeeName in the same way.
    /// </summary>
    public string? IncomingStaffName
    {
        get => ToEmployeeName;
        set => ToEmployeeName = value;
    }
    public ValmeRex.Data.Models.ShiftHandoverStatus Status { get; set; }
    /// <summary>
    /// Same enum-to-text rule as the SDOH names: read-only and recomputed from Status on every
    /// read.
    /// </summary>
    public string StatusName => Status.ToString();
    public DateTime ShiftStartTime { get; set; }
    public DateTime ShiftEndTime { get; set; }
    /// <summary>
    /// HandoverTime is ShiftStartTime under another name. Setting it moves the shift start, and no
    /// separate handover timestamp exists.
    /// </summary>
    public DateTime HandoverTime
    {
        get => ShiftStartTime;
        set => ShiftStartTime = value;
    }
    public string? Summary { get; set; }
    /// <summary>
    /// GeneralNotes aliases Summary. It is distinct from Notes below, which has its own storage.
    /// </summary>
    public string? GeneralNotes
    {
        get => Summary;
        set => Summary = value;
    }
    public List<HandoverItemDto> Items { get; set; } = new();
    public DateTime? AcknowledgedAt { get; set; }
    public string? Notes { get; set; }
}

public class ClinicPlanOptionDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public decimal MonthlyPrice { get; set; }
    public decimal AnnualPrice { get; set; }
    /// <summary>
    /// Currency defaults to the lowercase code "usd" when not set.
    /// </summary>
    public string Currency { get; set; } = "usd";
    public int? MaxUsers { get; set; }
    public int? MaxPatients { get; set; }
    /// <summary>
    /// The offer flags are separate from the prices. Both price fields are non-nullable, so a plan
    /// that does not offer an interval still carries a number for it, zero by default.
    /// </summary>
    public bool OffersMonthly { get; set; }
    public bool OffersAnnual { get; set; }
    /// <summary>Prepaid plan: the clinic pays the full cycle cost up front as a
    /// one-off Paymob charge and receives a complimentary period — no recurring
    /// Stripe billing. Admin-only checkout; not a self-serve plan.</summary>
    public bool IsPrepaid { get; set; }
    public bool IsCurrent { get; set; }
}

public class ClinicSubscriptionDto
{
    public Guid TenantId { get; set; }
    public string ClinicName { get; set; } = string.Empty;
    public bool HasSubscription { get; set; }
    public Guid? PlanId { get; set; }
    public string? PlanName { get; set; }
    public bool IsTrial { get; set; }
    /// <summary>
    /// Status and BillingInterval are nullable, so the DTO can describe a clinic with neither set.
    /// HasSubscription is a separate flag and is not derived from them.
    /// </summary>
    public ValmeRex.Data.Models.SubscriptionStatus? Status { get; set; }
    public ValmeRex.Data.Models.SubscriptionBillingInterval? BillingInterval { get; set; }
    public decimal? Price { get; set; }
    public string? Currency { get; set; }
    public DateTime? TrialEndsAt { get; set; }
    public DateTime? CurrentPeriodEnd { get; set; }
    public DateTime? PastDueSince { get; set; }
    public bool CancelAtPeriodEnd { get; set; }
    public bool IsBlocked { get; set; }
    public string? BlockedReason { get; set; }
    /// <summary>
    /// Invoices and Plans both start as empty lists.
    /// </summary>
    public List<SubscriptionInvoiceDto> Invoices { get; set; } = new();
    public List<ClinicPlanOptionDto> Plans { get; set; } = new();
    public bool HasPaidSubscription { get; set; }
    /// <summary>The active plan is prepaid: non-renewing with a finite
    /// complimentary end. Drives the "Renew (prepaid)" checkout and the blocked
    /// screen's prepaid wording.</summary>
    public bool IsPrepaid { get; set; }
    /// <summary>Absolute deadline of a blocked clinic's 10-day buffer (start +
    /// 10 calendar days). Null when open or unknown.</summary>
    public DateTime? AccessExpiresAt { get; set; }
    /// <summary>
    /// CanManageBilling is a plain flag. This class does not compute it from any other field.
    /// </summary>
    public bool CanManageBilling { get; set; }
}

/// <summary>
/// This is a sealed positional record: each of the ten parameters becomes an init-only property,
/// and two intentions with the same values compare equal. The amount is a long count of cents, not
/// a decimal, so any scaling and rounding from a decimal price happens outside this record.
/// </summary>
public sealed record PaymobIntention(
    long AmountCents,
    string Currency,
    string ItemName,
    string Reference,
    string FirstName,
    string LastName,
    string Email,
    string Phone,
    string NotificationUrl,
    string RedirectionUrl);
