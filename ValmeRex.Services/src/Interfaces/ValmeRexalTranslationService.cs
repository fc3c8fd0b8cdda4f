/*
 * Clinical translations at the Clinical level, attached to any entity named by a string entity
 * type and a Guid id. They are written through one create-or-update call and deleted by
 * translation id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface ValmeRexalTranslationService
{
    Task<OperationResult<IEnumerable<ClinicalTranslationDto>>> GetTranslationsAsync(string entityType, Guid entityId, CancellationToken ct = default);
    Task<OperationResult<ClinicalTranslationDto>> CreateOrUpdateAsync(ClinicalTranslationCreateUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);
}
