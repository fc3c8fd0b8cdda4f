namespace ValmeRex.Services.DTOs;

/// <summary>
/// Which standard vital signs an examination template shows, and its extra numeric vitals. Read
/// from the template's VitalSignsConfigJson; a new instance shows every standard vital.
/// </summary>
public class VitalSignsConfig
{
    public bool ShowTemperature { get; set; } = true;
    public bool ShowWeight { get; set; } = true;
    public bool ShowRespiratoryRate { get; set; } = true;
    public bool ShowBloodPressure { get; set; } = true;
    public List<CustomVitalConfig> CustomVitals { get; set; } = new();
}
