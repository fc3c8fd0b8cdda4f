/*
 * Input for creating or updating a prior authorization. Unlike PriorAuthorizationDto, it has no
 * authorization number, approval or denial data, or used units.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class PriorAuthCreateUpdateDto
{
    public int? ApprovedUnits { get; set; }
    public DateTime? ExpirationDate { get; set; }
    /// <summary>
    /// Nullable, so a request can omit it.
    /// </summary>
    public Guid? Id { get; set; }
    public Guid? InsurancePlanId { get; set; }
    public string? Notes { get; set; }
    public Guid PatientId { get; set; }
    public string ServiceCode { get; set; } = string.Empty;
    public string? ServiceDescription { get; set; }
    public PriorAuthStatus Status { get; set; }
    public DateTime? SubmittedDate { get; set; }
}
