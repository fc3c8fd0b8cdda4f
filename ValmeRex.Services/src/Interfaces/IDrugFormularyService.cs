/*
 * Declares the asynchronous contract for drug formularies and the items inside them. Formularies
 * have create, read, update and delete calls, and items have a parallel set. Every call reports
 * through OperationResult, in its generic form when it carries a DTO, and takes an optional
 * cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface IDrugFormularyService
{
    Task<OperationResult<IEnumerable<DrugFormularyDto>>> GetFormulariesAsync(CancellationToken ct = default);
    Task<OperationResult<DrugFormularyDto>> GetFormularyByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<DrugFormularyDto>> CreateFormularyAsync(DrugFormularyDto dto, CancellationToken ct = default);
    Task<OperationResult<DrugFormularyDto>> UpdateFormularyAsync(Guid id, DrugFormularyDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteFormularyAsync(Guid id, CancellationToken ct = default);

    /// <summary>
    /// Items are listed by formulary id, but CreateItemAsync takes no formulary id, so any link to
    /// a formulary can only come from the item DTO.
    /// </summary>
    Task<OperationResult<IEnumerable<FormularyItemDto>>> GetFormularyItemsAsync(Guid formularyId, CancellationToken ct = default);
    Task<OperationResult<FormularyItemDto>> CreateItemAsync(FormularyItemDto dto, CancellationToken ct = default);
    Task<OperationResult<FormularyItemDto>> UpdateItemAsync(Guid id, FormularyItemDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteItemAsync(Guid id, CancellationToken ct = default);
}
