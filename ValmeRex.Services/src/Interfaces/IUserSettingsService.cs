/*
 * Remote contract open to any clinic user for reading and writing string settings by key or by key
 * prefix, each optionally tied to a user id.
 */
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;
[RemoteService(RemoteAccess.AnyClinicUser)]
public interface IUserSettingsService
{
    Task<string?> GetSettingAsync(
        string key,
        [RemoteCaller(AllowNullFor = RemoteAccess.AnyClinicUser)] Guid? userId = null,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// The write calls mark the user id with AllowNullFor set to Administration, while the read
    /// calls use AnyClinicUser.
    /// </summary>
    Task SetSettingAsync(
        string key,
        string value,
        [RemoteCaller(AllowNullFor = RemoteAccess.Administration)] Guid? userId = null,
        CancellationToken cancellationToken = default);
    Task<Dictionary<string, string>> GetSettingsByPrefixAsync(
        string prefix,
        [RemoteCaller(AllowNullFor = RemoteAccess.AnyClinicUser)] Guid? userId = null,
        CancellationToken cancellationToken = default);
    Task SetSettingsAsync(
        Dictionary<string, string> settings,
        [RemoteCaller(AllowNullFor = RemoteAccess.Administration)] Guid? userId = null,
        CancellationToken cancellationToken = default);
}
