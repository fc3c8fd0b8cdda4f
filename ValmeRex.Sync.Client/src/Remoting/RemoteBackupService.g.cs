#nullable enable

using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteBackupService : global::ValmeRex.Services.Interfaces.IBackupService
{
    private const string Service = "BackupService";

    private readonly RemoteServiceInvoker _invoker;

    public RemoteBackupService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<List<global::ValmeRex.Services.DTOs.BackupRecordDto>> GetBackupsAsync(string? type, string? status) => _invoker.InvokeValueAsync<List<global::ValmeRex.Services.DTOs.BackupRecordDto>>(Service, "GetBackupsAsync", new Dictionary<string, object?>
    {
        ["type"] = type,
        ["status"] = status,
    });

    public Task<global::ValmeRex.Services.DTOs.BackupRecordDto?> GetBackupByIdAsync(global::System.Guid id) => _invoker.InvokeValueAsync<global::ValmeRex.Services.DTOs.BackupRecordDto?>(Service, "GetBackupByIdAsync", new Dictionary<string, object?>
    {
        ["id"] = id,
    });

    public Task<global::ValmeRex.Services.DTOs.BackupRecordDto> CreateBackupAsync(global::ValmeRex.Services.DTOs.CreateBackupDto dto, global::System.Guid? userId) => _invoker.InvokeValueAsync<global::ValmeRex.Services.DTOs.BackupRecordDto>(Service, "CreateBackupAsync", new Dictionary<string, object?>
    {
        ["dto"] = dto,
        ["userId"] = userId,
    });

    public Task<bool> DeleteBackupAsync(global::System.Guid id) => _invoker.InvokeValueAsync<bool>(Service, "DeleteBackupAsync", new Dictionary<string, object?>
    {
        ["id"] = id,
    });

    public Task<bool> RestoreBackupAsync(global::ValmeRex.Services.DTOs.RestoreBackupDto dto) => _invoker.InvokeValueAsync<bool>(Service, "RestoreBackupAsync", new Dictionary<string, object?>
    {
        ["dto"] = dto,
    });

    public Task<bool> VerifyBackupAsync(global::System.Guid id) => _invoker.InvokeValueAsync<bool>(Service, "VerifyBackupAsync", new Dictionary<string, object?>
    {
        ["id"] = id,
    });

    public Task<byte[]?> DownloadBackupAsync(global::System.Guid id) => _invoker.InvokeValueAsync<byte[]?>(Service, "DownloadBackupAsync", new Dictionary<string, object?>
    {
        ["id"] = id,
    });

    public Task<global::ValmeRex.Services.DTOs.BackupSettingsDto> GetSettingsAsync() => _invoker.InvokeValueAsync<global::ValmeRex.Services.DTOs.BackupSettingsDto>(Service, "GetSettingsAsync", RemoteServiceInvoker.NoArguments, default);

    public Task<global::ValmeRex.Services.DTOs.BackupSettingsDto> UpdateSettingsAsync(global::ValmeRex.Services.DTOs.BackupSettingsDto dto) => _invoker.InvokeValueAsync<global::ValmeRex.Services.DTOs.BackupSettingsDto>(Service, "UpdateSettingsAsync", new Dictionary<string, object?>
    {
        ["dto"] = dto,
    });

    public Task<global::ValmeRex.Services.DTOs.BackupStatisticsDto> GetStatisticsAsync() => _invoker.InvokeValueAsync<global::ValmeRex.Services.DTOs.BackupStatisticsDto>(Service, "GetStatisticsAsync", RemoteServiceInvoker.NoArguments, default);

    /// <summary>Server-only.</summary>
    public Task ProcessScheduledBackupsAsync() => RemoteServiceInvoker.ServerOnlyVoid();
}
