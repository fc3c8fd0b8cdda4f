/*
 * Read shape of a prior authorization for one patient and service code, with its dates, units and
 * status.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class PriorAuthorizationDto
{
    public DateTime? ApprovedDate { get; set; }
    /// <summary>
    /// Nullable, while UsedUnits is not, so usage reads 0 even when no approved count is set.
    /// </summary>
    public int? ApprovedUnits { get; set; }
    public string AuthorizationNumber { get; set; } = string.Empty;
    public string? DenialReason { get; set; }
    public DateTime? ExpirationDate { get; set; }
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public string ServiceCode { get; set; } = string.Empty;
    public string? ServiceDescription { get; set; }
    public PriorAuthStatus Status { get; set; }
    /// <summary>
    /// Computed from Status on each read.
    /// </summary>
    public string StatusName => Status.ToString();
    public DateTime? SubmittedDate { get; set; }
    public int UsedUnits { get; set; }
}
