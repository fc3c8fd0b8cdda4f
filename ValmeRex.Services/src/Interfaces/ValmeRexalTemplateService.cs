/*
 * Clinical templates at the Clinical level. They can be read all at once, by a string category, or
 * by id, then created or updated through one DTO, or deleted.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface ValmeRexalTemplateService
{
    Task<OperationResult<IEnumerable<ClinicalTemplateDto>>> GetAllAsync(CancellationToken ct = default);
    /// <summary>
    /// The category is a free-form string, not an enum.
    /// </summary>
    Task<OperationResult<IEnumerable<ClinicalTemplateDto>>> GetByCategoryAsync(string category, CancellationToken ct = default);
    Task<OperationResult<ClinicalTemplateDto>> GetByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<ClinicalTemplateDto>> CreateOrUpdateAsync(ClinicalTemplateCreateUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);
}
