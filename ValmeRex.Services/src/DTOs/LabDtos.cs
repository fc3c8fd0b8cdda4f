/*
 * Shapes for laboratory work: orders with their results, a filter for paged order searches, test
 * templates, aggregate statistics, and integration records for orders sent to an external lab.
 * Order priority, order status and result status are free strings, while integration status uses
 * the LabIntegrationStatus enum. Orders carry total and completed test counts alongside the
 * Results list, so the counts are stored values rather than derived from it.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class LabOrderDto
{
    public Guid Id { get; set; }
    public string OrderNumber { get; set; } = string.Empty;
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public string? PatientCode { get; set; }
    public Guid? ExaminationId { get; set; }
    public Guid? OrderedById { get; set; }
    public string? OrderedByName { get; set; }
    public DateTime OrderDate { get; set; }
    public string Priority { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string? ClinicalNotes { get; set; }
    public DateTime? CollectionDate { get; set; }
    public DateTime? ResultDate { get; set; }
    public string? ExternalLabReference { get; set; }
    public decimal TotalCost { get; set; }
    /// <summary>
    /// Stored counts; nothing in this type ties them to Results.Count, so they can differ from the
    /// list's length.
    /// </summary>
    public int TotalTests { get; set; }
    public int CompletedTests { get; set; }
    public List<LabResultDto> Results { get; set; } = new();
}

public class LabOrderFilterDto
{
    public Guid? PatientId { get; set; }
    public string? Status { get; set; }
    public string? Priority { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    /// <summary>
    /// A nullable bool, so it holds three states: null, true or false.
    /// </summary>
    public bool? HasAbnormalResults { get; set; }
    public string? SearchTerm { get; set; }
    /// <summary>
    /// Paging defaults to page 1 with 20 per page when a caller sets nothing; no lower bound is
    /// enforced in this type.
    /// </summary>
    public int Page { get; set; } = 1;
    public int PageSize { get; set; } = 20;
}

public class LabResultDto
{
    public Guid Id { get; set; }
    public Guid LabOrderId { get; set; }
    public Guid? InvestigationId { get; set; }
    public string TestName { get; set; } = string.Empty;
    public string? Category { get; set; }
    public string? ResultValue { get; set; }
    public string? Unit { get; set; }
    public string? ReferenceRange { get; set; }
    public bool IsAbnormal { get; set; }
    /// <summary>
    /// IsAbnormal is a bool while AbnormalFlag is a free string; nothing in this type keeps the two
    /// in step.
    /// </summary>
    public string? AbnormalFlag { get; set; }
    public string? Interpretation { get; set; }
    public string Status { get; set; } = string.Empty;
    public Guid? ProcessedById { get; set; }
    public string? ProcessedByName { get; set; }
    public Guid? VerifiedById { get; set; }
    public string? VerifiedByName { get; set; }
    public DateTime? VerifiedAt { get; set; }
}

public class LabTestTemplateDto
{
    public Guid Id { get; set; }
    public string? Code { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Category { get; set; }
    public string? SampleType { get; set; }
    public string? Unit { get; set; }
    public string? ReferenceRange { get; set; }
    /// <summary>
    /// Sex-specific ranges sit beside the general ReferenceRange, and all three are free text.
    /// </summary>
    public string? MaleReferenceRange { get; set; }
    public string? FemaleReferenceRange { get; set; }
    public decimal Cost { get; set; }
    public int? TurnaroundTimeHours { get; set; }
    public string? PreparationInstructions { get; set; }
    public bool IsActive { get; set; }
    public int DisplayOrder { get; set; }
}

public class LabStatisticsDto
{
    public int TotalOrders { get; set; }
    public int PendingOrders { get; set; }
    public int CompletedToday { get; set; }
    public int PendingResults { get; set; }
    public int AbnormalResults { get; set; }
    public decimal TotalRevenue { get; set; }
    public decimal AverageOrderCost { get; set; }
    /// <summary>
    /// Dictionaries start empty and use the default string comparer, which is case-sensitive, so
    /// keys differing only in case count separately.
    /// </summary>
    public Dictionary<string, int> OrdersByPriority { get; set; } = new();
    public Dictionary<string, int> OrdersByStatus { get; set; } = new();
    public Dictionary<string, int> TopTests { get; set; } = new();
}

public class LabIntegrationOrderDto
{
    public Guid Id { get; set; }
    public Guid LabOrderId { get; set; }
    public string ExternalLabCode { get; set; } = string.Empty;
    public string? ExternalOrderId { get; set; }
    public LabIntegrationStatus Status { get; set; }
    public DateTime SentDate { get; set; }
    public DateTime? ResultReceivedDate { get; set; }
    public string? ErrorMessage { get; set; }
    /// <summary>
    /// A plain int defaulting to zero; this type sets no limit on it.
    /// </summary>
    public int RetryCount { get; set; }
}

public class LabIntegrationOrderCreateDto
{
    /// <summary>
    /// Takes only the lab order and external lab code; status, dates, error and retry count are
    /// absent.
    /// </summary>
    public Guid? Id { get; set; }
    public Guid LabOrderId { get; set; }
    public string ExternalLabCode { get; set; } = string.Empty;
}
