/*
 * Declares the clinical shift-handover contract. It lists handovers with an optional from-date,
 * fetches, creates and deletes them, and moves them through submit and acknowledge calls. It also
 * reads and adds the items that belong to a handover.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;


namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface IShiftHandoverService
{
    Task<OperationResult<IEnumerable<ShiftHandoverDto>>> GetHandoversAsync(DateTime? fromDate = null, CancellationToken ct = default);
    Task<OperationResult<ShiftHandoverDto>> GetHandoverByIdAsync(Guid id, CancellationToken ct = default);
    /// <summary>
    /// There are two create paths. This one takes the full ShiftHandoverDto, and
    /// CreateOrUpdateHandoverAsync takes a dedicated create/update DTO.
    /// </summary>
    Task<OperationResult<ShiftHandoverDto>> CreateHandoverAsync(ShiftHandoverDto dto, CancellationToken ct = default);
    Task<OperationResult<ShiftHandoverDto>> CreateOrUpdateHandoverAsync(ShiftHandoverCreateUpdateDto dto, CancellationToken ct = default);
    /// <summary>
    /// Acknowledge and submit take only the id and return the handover as it stands after the call.
    /// </summary>
    Task<OperationResult<ShiftHandoverDto>> AcknowledgeHandoverAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<ShiftHandoverDto>> SubmitHandoverAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult> DeleteHandoverAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<IEnumerable<HandoverItemDto>>> GetItemsAsync(Guid handoverId, CancellationToken ct = default);
    /// <summary>
    /// Unlike GetItemsAsync, adding an item takes no handover id parameter, only the item create
    /// DTO.
    /// </summary>
    Task<OperationResult<HandoverItemDto>> AddItemAsync(HandoverItemCreateDto dto, CancellationToken ct = default);
}
