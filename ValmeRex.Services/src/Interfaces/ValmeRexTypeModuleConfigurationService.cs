/*
 * Module settings per ClinicType: list every configuration, or read or update the enabled module
 * names for one type.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces;

public interface ValmeRexTypeModuleConfigurationService
{
    Task<IReadOnlyList<ClinicTypeModuleConfigurationDto>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<string[]> GetEnabledModulesAsync(ClinicType clinicType, CancellationToken cancellationToken = default);
    /// <summary>
    /// Module names go in as a string sequence, and a configuration DTO comes back inside
    /// OperationResult.
    /// </summary>
    Task<OperationResult<ClinicTypeModuleConfigurationDto>> UpdateAsync(ClinicType clinicType, IEnumerable<string> enabledModules, CancellationToken cancellationToken = default);
}
