namespace ValmeRex.Services.DTOs;

/// <summary>
/// The catalogs and the current profile that the clinic setup form loads in one round-trip.
/// </summary>
public class ClinicSetupDto
{
    public List<ClinicTypeInfoDto> ClinicTypes { get; set; } = new();
    public List<ExaminationTemplateDto> Templates { get; set; } = new();
    public ClinicProfileDto? Profile { get; set; }
}
