/*
 * Declares the front-desk contract for medical equipment records and their maintenance logs.
 * Equipment is listed, fetched, upserted from one DTO or deleted. Logs are listed per equipment
 * item or appended.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.FrontDesk)]
public interface IEquipmentManagementService
{
    Task<OperationResult<IEnumerable<MedicalEquipmentDto>>> GetAllAsync(CancellationToken ct = default);
    Task<OperationResult<MedicalEquipmentDto>> GetByIdAsync(Guid id, CancellationToken ct = default);
    /// <summary>
    /// One call covers both creating and updating, driven by the create/update DTO.
    /// </summary>
    Task<OperationResult<MedicalEquipmentDto>> CreateOrUpdateAsync(MedicalEquipmentCreateUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);

    Task<OperationResult<IEnumerable<MaintenanceLogDto>>> GetMaintenanceLogsAsync(Guid equipmentId, CancellationToken ct = default);
    /// <summary>
    /// This interface offers only adding and listing of maintenance logs, with no update or delete.
    /// </summary>
    Task<OperationResult<MaintenanceLogDto>> AddMaintenanceLogAsync(MaintenanceLogCreateDto dto, CancellationToken ct = default);
}
