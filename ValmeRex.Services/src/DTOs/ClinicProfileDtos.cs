/*
 * Defines a clinic's profile as edited and as returned. In the edit shape nearly every setting is
 * nullable, so a request can leave it unset. The returned shape holds concrete values plus the
 * tenant name, the enabled module list and the template name.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ClinicProfileCreateUpdateDto
{
    public ClinicType ClinicType { get; set; }
    public Guid? ExaminationTemplateId { get; set; }
    public BillingModel? BillingModel { get; set; }
    public CodingSystem? CodingSystem { get; set; }
    public Guid? ConsultationServiceId { get; set; }
    /// <summary>
    /// Nullable here but a plain int on the returned shape, where it reads as 0 if never assigned.
    /// </summary>
    public int? DefaultSlotDurationMinutes { get; set; }
    public bool? AllowWalkIns { get; set; }
    public bool? RequiresGuardian { get; set; }
    public string? BookingConfigJson { get; set; }
    public string? CurrencyCode { get; set; }
    public string? CountryCode { get; set; }
    public string? TimeZoneId { get; set; }
    public Guid? Id { get; set; }
}

public class ClinicProfileDto
{
    public Guid? ConsultationServiceId { get; set; }
    public Guid Id { get; set; }
    public Guid ClinicTenantId { get; set; }
    public string? TenantName { get; set; }
    public ClinicType ClinicType { get; set; }
    /// <summary>
    /// This array has no initializer, so it is null unless the mapper assigns it.
    /// </summary>
    public string[] EnabledModules { get; set; }
    public Guid? ExaminationTemplateId { get; set; }
    public string ExaminationTemplateName { get; set; } = string.Empty;
    public BillingModel BillingModel { get; set; }
    public CodingSystem CodingSystem { get; set; }
    public string CurrencyCode { get; set; } = string.Empty;
    public string CountryCode { get; set; } = string.Empty;
    public string TimeZoneId { get; set; } = string.Empty;
    public int DefaultSlotDurationMinutes { get; set; }
    public bool AllowWalkIns { get; set; }
    public bool RequiresGuardian { get; set; }
    public string? BookingConfigJson { get; set; }
}
