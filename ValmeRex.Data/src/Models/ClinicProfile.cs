namespace ValmeRex.Data.Models;

/// <summary>
/// Clinic profile per tenant — stores clinic type, enabled modules, and defaults.
/// Replaces the boolean flags on Tenant (IsLaboratory, IsPharmacy, IsRadiologyCenter).
/// </summary>
public class ClinicProfile : BaseEntity
{
    public Guid ClinicTenantId { get; set; }
    public Tenant Tenant { get; set; } = null!;
    public ClinicType ClinicType { get; set; }
    public string? EnabledModulesJson { get; set; }
    public Guid? ExaminationTemplateId { get; set; }
    public ExaminationTemplate? ExaminationTemplate { get; set; }
    public BillingModel BillingModel { get; set; }
    public CodingSystem CodingSystem { get; set; }
    public Guid? ConsultationServiceId { get; set; }
    /// <summary>
    /// Overlaps DefaultSlotMinutes and AllowWalkIns inside BookingConfigJson; both default to 15
    /// and true, and nothing here keeps the two copies in step.
    /// </summary>
    public int DefaultSlotDurationMinutes { get; set; } = 15;
    /// <summary>
    /// No default; these codes must be set before saving.
    /// </summary>
    public string CurrencyCode { get; set; } = null!;
    public string CountryCode { get; set; } = null!;
    public string TimeZoneId { get; set; } = null!;
    public bool RequiresGuardian { get; set; }
    public bool AllowWalkIns { get; set; } = true;
    public string? BookingConfigJson { get; set; }
}
