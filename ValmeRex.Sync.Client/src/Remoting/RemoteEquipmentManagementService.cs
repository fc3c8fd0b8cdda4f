using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Generated remote proxy for IEquipmentManagementService.
/// </summary>
[System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteEquipmentManagementService : IEquipmentManagementService
{
    private const string Service = "EquipmentManagementService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteEquipmentManagementService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<System.Collections.Generic.IEnumerable<MedicalEquipmentDto>>> GetAllAsync(System.Threading.CancellationToken ct)
        => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<MedicalEquipmentDto>>(
            Service, "GetAllAsync",
            RemoteServiceInvoker.NoArguments,
            ct);

    public Task<OperationResult<MedicalEquipmentDto>> GetByIdAsync(System.Guid id, System.Threading.CancellationToken ct)
        => _invoker.InvokeAsync<MedicalEquipmentDto>(
            Service, "GetByIdAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["id"] = id },
            ct);

    public Task<OperationResult<MedicalEquipmentDto>> CreateOrUpdateAsync(MedicalEquipmentCreateUpdateDto dto, System.Threading.CancellationToken ct)
        => _invoker.InvokeAsync<MedicalEquipmentDto>(
            Service, "CreateOrUpdateAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto },
            ct);

    public Task<OperationResult> DeleteAsync(System.Guid id, System.Threading.CancellationToken ct)
        => _invoker.InvokeAsync(
            Service, "DeleteAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["id"] = id },
            ct);

    public Task<OperationResult<System.Collections.Generic.IEnumerable<MaintenanceLogDto>>> GetMaintenanceLogsAsync(System.Guid equipmentId, System.Threading.CancellationToken ct)
        => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<MaintenanceLogDto>>(
            Service, "GetMaintenanceLogsAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["equipmentId"] = equipmentId },
            ct);

    public Task<OperationResult<MaintenanceLogDto>> AddMaintenanceLogAsync(MaintenanceLogCreateDto dto, System.Threading.CancellationToken ct)
        => _invoker.InvokeAsync<MaintenanceLogDto>(
            Service, "AddMaintenanceLogAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto },
            ct);
}
