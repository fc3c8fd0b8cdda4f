/*
 * Reads and writes user settings on the client through the RemoteServiceInvoker it is given.
 * Unlike the OperationResult-returning services, these methods return raw values or a plain Task.
 * They use InvokeValueAsync for lookups and InvokeVoidAsync for writes. Each passes the constant
 * service name, the method name and arguments keyed by parameter name.
 */
#pragma warning disable
namespace ValmeRex.Sync.Client.Remoting;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteUserSettingsService : IUserSettingsService {
    private const string Service = "UserSettingsService";
    private readonly RemoteServiceInvoker _invoker;
    public RemoteUserSettingsService(RemoteServiceInvoker invoker) { _invoker = invoker; }

    /// <summary>
    /// A null userId is still sent under its key; the nullable string result is whatever
    /// InvokeValueAsync yields for that type.
    /// </summary>
    public Task<string?> GetSettingAsync(string key, Guid? userId, CancellationToken cancellationToken = default) => _invoker.InvokeValueAsync<string?>(Service, "GetSettingAsync", new Dictionary<string, object?>{ ["key"] = key, ["userId"] = userId }, cancellationToken);
    /// <summary>
    /// A null value is passed through as an entry rather than being skipped.
    /// </summary>
    public Task SetSettingAsync(string key, string? value, Guid? userId, CancellationToken cancellationToken = default) => _invoker.InvokeVoidAsync(Service, "SetSettingAsync", new Dictionary<string, object?>{ ["key"] = key, ["value"] = value, ["userId"] = userId }, cancellationToken);
    public Task<Dictionary<string, string?>> GetSettingsByPrefixAsync(string prefix, Guid? userId, CancellationToken cancellationToken = default) => _invoker.InvokeValueAsync<Dictionary<string, string?>>(Service, "GetSettingsByPrefixAsync", new Dictionary<string, object?>{ ["prefix"] = prefix, ["userId"] = userId }, cancellationToken);
    /// <summary>
    /// The whole settings dictionary is nested as one argument value under "settings", not spread
    /// into the outer argument dictionary.
    /// </summary>
    public Task SetSettingsAsync(Dictionary<string, string?> settings, Guid? userId, CancellationToken cancellationToken = default) => _invoker.InvokeVoidAsync(Service, "SetSettingsAsync", new Dictionary<string, object?>{ ["settings"] = settings, ["userId"] = userId }, cancellationToken);
}
