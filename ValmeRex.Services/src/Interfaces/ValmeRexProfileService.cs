/*
 * Reads and writes for clinic profile and configuration: the profile itself, which modules are
 * enabled or allowed, clinic types, examination templates, and custom field definitions and
 * values. Reads return bare DTOs, arrays or bools, while saves and deletes return OperationResult,
 * so only writes can report failure through a result status. Unlike most of the interfaces
 * alongside it, this one carries no RemoteService attribute.
 */
using ValmeRex.Services.DTOs;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValmeRex.Data.Models;

namespace ValmeRex.Services.Interfaces
{
    public interface ValmeRexProfileService
    {
        Task<ClinicProfileDto> GetCurrentProfileAsync(CancellationToken cancellationToken = default);
        Task<OperationResult<ClinicProfileDto>> SaveProfileAsync(ClinicProfileCreateUpdateDto dto, CancellationToken cancellationToken = default);
        Task<string[]> GetEnabledModulesAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// The module is named by a plain string, matching the string arrays returned by the two
        /// module list methods.
        /// </summary>
        Task<bool> IsModuleEnabledAsync(string moduleName, CancellationToken cancellationToken = default);
        Task<string[]> GetAllowedModulesAsync(CancellationToken cancellationToken = default);

        Task<IEnumerable<ClinicTypeInfoDto>> GetClinicTypesAsync(CancellationToken cancellationToken = default);
        Task<IEnumerable<ExaminationTemplateDto>> GetExaminationTemplatesAsync(CancellationToken cancellationToken = default);
        Task<ExaminationTemplateDto> GetExaminationTemplateByIdAsync(Guid id, CancellationToken cancellationToken = default);
        Task<ExaminationTemplateDto> GetActiveExaminationTemplateAsync(CancellationToken cancellationToken = default);
        Task<OperationResult<ExaminationTemplateDto>> SaveExaminationTemplateAsync(ExaminationTemplateCreateUpdateDto dto, CancellationToken cancellationToken = default);
        Task<OperationResult> DeleteExaminationTemplateAsync(Guid id, CancellationToken cancellationToken = default);

        /// <summary>
        /// entityType is optional and nullable here, unlike the required entityType taken by the
        /// value methods below.
        /// </summary>
        Task<IEnumerable<CustomFieldDefinitionDto>> GetCustomFieldDefinitionsAsync(CustomFieldEntityType? entityType = null, CancellationToken cancellationToken = default);
        Task<OperationResult<CustomFieldDefinitionDto>> SaveCustomFieldDefinitionAsync(CustomFieldDefinitionCreateUpdateDto dto, CancellationToken cancellationToken = default);
        Task<OperationResult> DeleteCustomFieldDefinitionAsync(Guid id, CancellationToken cancellationToken = default);
        /// <summary>
        /// Values are addressed by entity type plus entity id, and are saved together as one
        /// sequence through SaveCustomFieldValuesAsync.
        /// </summary>
        Task<IEnumerable<CustomFieldValueDto>> GetCustomFieldValuesAsync(CustomFieldEntityType entityType, Guid entityId, CancellationToken cancellationToken = default);
        Task<OperationResult> SaveCustomFieldValuesAsync(IEnumerable<CustomFieldValueSaveDto> values, CancellationToken cancellationToken = default);
    }
}
