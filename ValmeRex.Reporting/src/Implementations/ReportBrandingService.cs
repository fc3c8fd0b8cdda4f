using ValmeRex.Reporting.Interfaces;
using ValmeRex.Reporting.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Implementations;

/// <summary>
/// Reads branding from settings whose keys start with "clinic." and
/// falls back to safe defaults when the keys aren't populated yet.
///
/// Keys:
///   clinic.name, clinic.address, clinic.phone, clinic.prescriptionHeader, clinic.prescriptionFooter,
///   clinic.showLogo, clinic.showPatientAge, clinic.showDoctorSignature
/// </summary>
public class ReportBrandingService : IReportBrandingService
{
    private readonly IUserSettingsService _userSettingsService;
    private readonly ValmeRexProfileService _clinicProfileService;

    public ReportBrandingService(IUserSettingsService userSettingsService, ValmeRexProfileService clinicProfileService)
    {
        _userSettingsService = userSettingsService;
        _clinicProfileService = clinicProfileService;
    }

    /// <summary>
    /// The clinic name falls back in this order: the clinic.name setting, then the profile's
    /// TenantName (the profile may be null), then "ValmeRex". A blank value at any step passes on to
    /// the next.
    /// </summary>
    public async Task<ReportBrandingDto> GetBrandingAsync(CancellationToken cancellationToken = default)
    {
        var profile = await _clinicProfileService.GetCurrentProfileAsync(cancellationToken);
        var settings = await _userSettingsService.GetSettingsByPrefixAsync("clinic.", cancellationToken: cancellationToken);

        var branding = new ReportBrandingDto
        {
            ClinicName            = NonBlank(settings.GetValueOrDefault("clinic.name"))
                                    ?? NonBlank(profile?.TenantName)
                                    ?? "ValmeRex",
            ClinicAddress         = NonBlank(settings.GetValueOrDefault("clinic.address")),
            ClinicPhone           = NonBlank(settings.GetValueOrDefault("clinic.phone")),
            PrescriptionHeader    = settings.GetValueOrDefault("clinic.prescriptionHeader"),
            PrescriptionFooter    = settings.GetValueOrDefault("clinic.prescriptionFooter"),
        };

        // A flag replaces the DTO default only when its value parses as a bool ("true", "False";
        // case is ignored). A missing or malformed value keeps the default.
        if (bool.TryParse(settings.GetValueOrDefault("clinic.showLogo"), out var showLogo))
            branding.ShowLogo = showLogo;
        if (bool.TryParse(settings.GetValueOrDefault("clinic.showPatientAge"), out var showAge))
            branding.ShowPatientAge = showAge;
        if (bool.TryParse(settings.GetValueOrDefault("clinic.showDoctorSignature"), out var showSig))
            branding.ShowDoctorSignature = showSig;

        return branding;
    }

    /// <summary>
    /// Whitespace-only input becomes null so the ?? chain above moves on. For example, "  " gives
    /// null and " Main St " gives "Main St".
    /// </summary>
    private static string? NonBlank(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
