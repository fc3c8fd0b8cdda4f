/*
 * Declares the contract for sign-in, tenant selection, and user, role and permission
 * administration, grouped into regions. The interface as a whole is marked
 * RemoteService(Administration), and many members add their own RemoteAccess attribute. Most
 * authentication and tenant members are ServerOnly. The administrator check, permission check and
 * password change are AnyClinicUser. Where the acting user matters, the id travels as a Guid
 * parameter tagged [RemoteCaller].
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces
{
    /// <summary>
    /// Authentication and user management service interface
    /// </summary>
    [RemoteService(RemoteAccess.Administration)]
    public interface IAuthService
    {
        #region Authentication

        [RemoteAccess(RemoteAccess.ServerOnly)]
        Task<LoginResponse> LoginAsync(LoginRequest request);
        [RemoteAccess(RemoteAccess.ServerOnly)]
        Task<LoginResponse> RegisterAsync(RegisterRequest request);
        [RemoteAccess(RemoteAccess.ServerOnly)]
        Task<UserDto?> GetAccountByIdAsync(Guid userId);
        [RemoteAccess(RemoteAccess.ServerOnly)]
        Task RecordSignInAsync(Guid userId);
        /// <summary>
        /// Tenant selection returns the same LoginResponse type as login and registration.
        /// </summary>
        [RemoteAccess(RemoteAccess.ServerOnly)]
        Task<LoginResponse> SelectTenantAsync(Guid userId, Guid tenantId);
        [RemoteAccess(RemoteAccess.ServerOnly)]
        Task LogoutAsync();
        /// <summary>
        /// Same signature as GetAccountByIdAsync above, but it has no RemoteAccess attribute of its
        /// own, so it keeps only the interface-level Administration marking instead of ServerOnly.
        /// </summary>
        Task<UserDto?> GetUserByIdAsync(Guid userId);
        [RemoteAccess(RemoteAccess.ServerOnly)]
        Task<UserDto?> GetUserForTenantAsync(Guid userId, Guid tenantId);
        /// <summary>
        /// The user being checked is the [RemoteCaller] parameter itself, not a separate target id.
        /// </summary>
        [RemoteAccess(RemoteAccess.AnyClinicUser)]
        Task<bool> IsClinicAdministratorAsync([RemoteCaller] Guid userId);

        #endregion

        #region User Management

        Task<List<UserDto>> GetAllUsersAsync([RemoteCaller] Guid actorUserId);
        Task<UserDto> CreateUserAsync(UserCreateDto dto, [RemoteCaller] Guid actorUserId);
        /// <summary>
        /// Update reuses UserCreateDto and names the target user through the separate userId
        /// argument.
        /// </summary>
        Task<bool> UpdateUserAsync(Guid userId, UserCreateDto dto, [RemoteCaller] Guid actorUserId);
        Task<bool> DeleteUserAsync(Guid userId, [RemoteCaller] Guid actorUserId);
        /// <summary>
        /// Besides the caller id, it takes an optional [RemoteSession] session id that defaults to
        /// null.
        /// </summary>
        [RemoteAccess(RemoteAccess.AnyClinicUser)]
        Task<bool> ChangePasswordAsync(ChangePasswordDto dto, [RemoteCaller] Guid actorUserId, [RemoteSession] Guid? currentSessionId = null);
        /// <summary>
        /// An administrative reset takes the new password as a plain string, whereas
        /// ChangePasswordAsync takes a ChangePasswordDto.
        /// </summary>
        Task<bool> ResetPasswordAsync(Guid userId, string newPassword, [RemoteCaller] Guid actorUserId);
        Task<bool> ToggleUserActiveAsync(Guid userId, [RemoteCaller] Guid actorUserId);

        #endregion

        #region Role Management

        Task<List<RoleDto>> GetAllRolesAsync([RemoteCaller] Guid actorUserId);
        Task<RoleDto?> GetRoleByIdAsync(Guid roleId, [RemoteCaller] Guid actorUserId);
        /// <summary>
        /// Roles are linked to permissions by a list of permission Guids here, while
        /// HasPermissionAsync checks by a string code.
        /// </summary>
        Task<RoleDto> CreateRoleAsync(string name, string description, List<Guid> permissionIds, [RemoteCaller] Guid actorUserId);
        Task<bool> UpdateRoleAsync(Guid roleId, string name, string description, List<Guid> permissionIds, [RemoteCaller] Guid actorUserId);
        Task<bool> DeleteRoleAsync(Guid roleId, [RemoteCaller] Guid actorUserId);

        #endregion

        #region Permission Management

        Task<List<PermissionDto>> GetAllPermissionsAsync([RemoteCaller] Guid actorUserId);
        /// <summary>
        /// The permission is named by its string code, and the user is the [RemoteCaller]
        /// parameter.
        /// </summary>
        [RemoteAccess(RemoteAccess.AnyClinicUser)]
        Task<bool> HasPermissionAsync([RemoteCaller] Guid userId, string permissionCode);

        #endregion

        #region Multi-Tenant

        /// <summary>
        /// Takes a plain userId with no [RemoteCaller] tag and is ServerOnly.
        /// </summary>
        [RemoteAccess(RemoteAccess.ServerOnly)]
        Task<List<TenantDto>> GetAccessibleTenantsAsync(Guid userId);

        /// <summary>
        /// Grants a user access to a tenant they do not currently have access to.
        /// The caller (actorUserId) must themselves be a member of the target tenant.
        /// If the user doesn't exist in the target database (cross-DB scenario),
        /// a local user record is created on-the-fly.
        /// </summary>
        [RemoteAccess(RemoteAccess.ServerOnly)]
        Task<bool> GrantTenantAccessAsync(Guid userId, Guid tenantId, Guid actorUserId);

        #endregion
    }
}
