/*
 * Describes a clinic type: its name, default modules, and default billing model and coding system.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ClinicTypeInfoDto
{
    public ClinicType ClinicType { get; set; }
    public string Name { get; set; } = string.Empty;
    public string[] DefaultModules { get; set; }
    public BillingModel DefaultBillingModel { get; set; }
    public CodingSystem DefaultCodingSystem { get; set; }
}
