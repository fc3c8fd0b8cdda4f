#nullable enable

using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteAuthService : global::ValmeRex.Services.Interfaces.IAuthService
{
    private const string Service = "AuthService";

    private readonly RemoteServiceInvoker _invoker;

    public RemoteAuthService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    /// <summary>Server-only.</summary>
    public Task<global::ValmeRex.Services.DTOs.LoginResponse> LoginAsync(global::ValmeRex.Services.DTOs.LoginRequest request) => RemoteServiceInvoker.ServerOnlyValue<global::ValmeRex.Services.DTOs.LoginResponse>();

    /// <summary>Server-only.</summary>
    public Task<global::ValmeRex.Services.DTOs.LoginResponse> RegisterAsync(global::ValmeRex.Services.DTOs.RegisterRequest request) => RemoteServiceInvoker.ServerOnlyValue<global::ValmeRex.Services.DTOs.LoginResponse>();

    /// <summary>Server-only.</summary>
    public Task<global::ValmeRex.Services.DTOs.UserDto?> GetAccountByIdAsync(global::System.Guid userId) => RemoteServiceInvoker.ServerOnlyValue<global::ValmeRex.Services.DTOs.UserDto?>();

    /// <summary>Server-only.</summary>
    public Task RecordSignInAsync(global::System.Guid userId) => RemoteServiceInvoker.ServerOnlyVoid();

    /// <summary>Server-only.</summary>
    public Task<global::ValmeRex.Services.DTOs.LoginResponse> SelectTenantAsync(global::System.Guid userId, global::System.Guid tenantId) => RemoteServiceInvoker.ServerOnlyValue<global::ValmeRex.Services.DTOs.LoginResponse>();

    /// <summary>Server-only.</summary>
    public Task LogoutAsync() => RemoteServiceInvoker.ServerOnlyVoid();

    public Task<global::ValmeRex.Services.DTOs.UserDto?> GetUserByIdAsync(global::System.Guid userId) => _invoker.InvokeValueAsync<global::ValmeRex.Services.DTOs.UserDto?>(Service, "GetUserByIdAsync", new Dictionary<string, object?>
    {
        ["userId"] = userId,
    });

    /// <summary>Server-only.</summary>
    public Task<global::ValmeRex.Services.DTOs.UserDto?> GetUserForTenantAsync(global::System.Guid userId, global::System.Guid tenantId) => RemoteServiceInvoker.ServerOnlyValue<global::ValmeRex.Services.DTOs.UserDto?>();

    public Task<bool> IsClinicAdministratorAsync(global::System.Guid userId) => _invoker.InvokeValueAsync<bool>(Service, "IsClinicAdministratorAsync", new Dictionary<string, object?>
    {
        ["userId"] = userId,
    });

    public Task<List<global::ValmeRex.Services.DTOs.UserDto>> GetAllUsersAsync(global::System.Guid actorUserId) => _invoker.InvokeValueAsync<List<global::ValmeRex.Services.DTOs.UserDto>>(Service, "GetAllUsersAsync", new Dictionary<string, object?>
    {
        ["actorUserId"] = actorUserId,
    });

    public Task<global::ValmeRex.Services.DTOs.UserDto?> CreateUserAsync(global::ValmeRex.Services.DTOs.UserCreateDto dto, global::System.Guid actorUserId) => _invoker.InvokeValueAsync<global::ValmeRex.Services.DTOs.UserDto?>(Service, "CreateUserAsync", new Dictionary<string, object?>
    {
        ["dto"] = dto,
        ["actorUserId"] = actorUserId,
    });

    public Task<bool> UpdateUserAsync(global::System.Guid userId, global::ValmeRex.Services.DTOs.UserCreateDto dto, global::System.Guid actorUserId) => _invoker.InvokeValueAsync<bool>(Service, "UpdateUserAsync", new Dictionary<string, object?>
    {
        ["userId"] = userId,
        ["dto"] = dto,
        ["actorUserId"] = actorUserId,
    });

    public Task<bool> DeleteUserAsync(global::System.Guid userId, global::System.Guid actorUserId) => _invoker.InvokeValueAsync<bool>(Service, "DeleteUserAsync", new Dictionary<string, object?>
    {
        ["userId"] = userId,
        ["actorUserId"] = actorUserId,
    });

    public Task<bool> ChangePasswordAsync(global::ValmeRex.Services.DTOs.ChangePasswordDto dto, global::System.Guid actorUserId, global::System.Guid? currentSessionId) => _invoker.InvokeValueAsync<bool>(Service, "ChangePasswordAsync", new Dictionary<string, object?>
    {
        ["dto"] = dto,
        ["actorUserId"] = actorUserId,
        ["currentSessionId"] = currentSessionId,
    });

    public Task<bool> ResetPasswordAsync(global::System.Guid userId, string newPassword, global::System.Guid actorUserId) => _invoker.InvokeValueAsync<bool>(Service, "ResetPasswordAsync", new Dictionary<string, object?>
    {
        ["userId"] = userId,
        ["newPassword"] = newPassword,
        ["actorUserId"] = actorUserId,
    });

    public Task<bool> ToggleUserActiveAsync(global::System.Guid userId, global::System.Guid actorUserId) => _invoker.InvokeValueAsync<bool>(Service, "ToggleUserActiveAsync", new Dictionary<string, object?>
    {
        ["userId"] = userId,
        ["actorUserId"] = actorUserId,
    });

    public Task<List<global::ValmeRex.Services.DTOs.RoleDto>> GetAllRolesAsync(global::System.Guid actorUserId) => _invoker.InvokeValueAsync<List<global::ValmeRex.Services.DTOs.RoleDto>>(Service, "GetAllRolesAsync", new Dictionary<string, object?>
    {
        ["actorUserId"] = actorUserId,
    });

    public Task<global::ValmeRex.Services.DTOs.RoleDto?> GetRoleByIdAsync(global::System.Guid roleId, global::System.Guid actorUserId) => _invoker.InvokeValueAsync<global::ValmeRex.Services.DTOs.RoleDto?>(Service, "GetRoleByIdAsync", new Dictionary<string, object?>
    {
        ["roleId"] = roleId,
        ["actorUserId"] = actorUserId,
    });

    public Task<global::ValmeRex.Services.DTOs.RoleDto?> CreateRoleAsync(string name, string? description, List<global::System.Guid> permissionIds, global::System.Guid actorUserId) => _invoker.InvokeValueAsync<global::ValmeRex.Services.DTOs.RoleDto?>(Service, "CreateRoleAsync", new Dictionary<string, object?>
    {
        ["name"] = name,
        ["description"] = description,
        ["permissionIds"] = permissionIds,
        ["actorUserId"] = actorUserId,
    });

    public Task<bool> UpdateRoleAsync(global::System.Guid roleId, string name, string? description, List<global::System.Guid> permissionIds, global::System.Guid actorUserId) => _invoker.InvokeValueAsync<bool>(Service, "UpdateRoleAsync", new Dictionary<string, object?>
    {
        ["roleId"] = roleId,
        ["name"] = name,
        ["description"] = description,
        ["permissionIds"] = permissionIds,
        ["actorUserId"] = actorUserId,
    });

    public Task<bool> DeleteRoleAsync(global::System.Guid roleId, global::System.Guid actorUserId) => _invoker.InvokeValueAsync<bool>(Service, "DeleteRoleAsync", new Dictionary<string, object?>
    {
        ["roleId"] = roleId,
        ["actorUserId"] = actorUserId,
    });

    public Task<List<global::ValmeRex.Services.DTOs.PermissionDto>> GetAllPermissionsAsync(global::System.Guid actorUserId) => _invoker.InvokeValueAsync<List<global::ValmeRex.Services.DTOs.PermissionDto>>(Service, "GetAllPermissionsAsync", new Dictionary<string, object?>
    {
        ["actorUserId"] = actorUserId,
    });

    public Task<bool> HasPermissionAsync(global::System.Guid userId, string permissionCode) => _invoker.InvokeValueAsync<bool>(Service, "HasPermissionAsync", new Dictionary<string, object?>
    {
        ["userId"] = userId,
        ["permissionCode"] = permissionCode,
    });

    /// <summary>Server-only.</summary>
    public Task<List<global::ValmeRex.Services.DTOs.TenantDto>> GetAccessibleTenantsAsync(global::System.Guid userId) => RemoteServiceInvoker.ServerOnlyValue<List<global::ValmeRex.Services.DTOs.TenantDto>>();

    /// <summary>Server-only.</summary>
    public Task<bool> GrantTenantAccessAsync(global::System.Guid userId, global::System.Guid tenantId, global::System.Guid actorUserId) => RemoteServiceInvoker.ServerOnlyValue<bool>();
}
