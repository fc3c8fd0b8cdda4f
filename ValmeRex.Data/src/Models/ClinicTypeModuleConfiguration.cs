namespace ValmeRex.Data.Models;

/// <summary>
/// Module flags by clinic type — replaces UserRoleModuleRight for clinic-type-based module control.
/// </summary>
public class ClinicTypeModuleConfiguration
{
    public ClinicType ClinicType { get; set; }
    /// <summary>
    /// Defaults to an empty JSON array, so no module is enabled until set.
    /// </summary>
    public string EnabledModulesJson { get; set; } = "[]";
    /// <summary>
    /// Initialised to the UTC time of construction.
    /// </summary>
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}
