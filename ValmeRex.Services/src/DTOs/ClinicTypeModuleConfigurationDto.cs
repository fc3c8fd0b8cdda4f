/*
 * Pairs a clinic type with its enabled modules, and ClinicTypeName is the enum's name.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ClinicTypeModuleConfigurationDto
{
    public ClinicType ClinicType { get; set; }
    public string ClinicTypeName => ClinicType.ToString();
    public string[] EnabledModules { get; set; }
}
