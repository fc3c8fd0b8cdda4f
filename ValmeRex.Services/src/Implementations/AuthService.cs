/*
 * Signs clinic accounts in by email and password, and lets a clinic's administrators manage its
 * users, roles, permissions and memberships. Sign-in runs in two steps: LoginAsync finds the
 * account by a case-insensitive email search across all clinics, applies the lockout rules and
 * checks the password against a BCrypt hash or an older SHA-256 hash, which it then replaces with
 * BCrypt. SelectTenantAsync then checks email verification, membership, subscription status and
 * setup state before it sets the clinic on the shared TenantAccessor. Most management methods
 * begin with IsClinicAdministratorAsync, which reads the accessor's current clinic, so a clinic
 * must be selected before they can succeed. Records are removed by setting IsDeleted rather than
 * by deleting rows, and every change is written through the one ClinicDbContext.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Tenancy;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Services.Implementations
{
    public partial class AuthService : IAuthService
    {
        /// <summary>
        /// Many queries here call IgnoreQueryFilters, so they state their own IsDeleted and clinic
        /// conditions; changes are staged on this context and written by SaveChangesAsync.
        /// </summary>
        private readonly ClinicDbContext _context;
        /// <summary>
        /// Holds the selected clinic. SelectTenantAsync sets it, and the admin checks, the role
        /// includes and the membership lookups all read CurrentTenantId from it.
        /// </summary>
        private readonly TenantAccessor _tenantAccessor;
        /// <summary>
        /// Used only in GetAccessibleTenantsAsync, which attaches each clinic's subscription
        /// status.
        /// </summary>
        private readonly ITenantSubscriptionService _tenantSubscriptionService;
        private const string EmailInUseMessage = "This email is already used by another account";
        /// <summary>
        /// The same text is returned for missing input, an unknown or ambiguous email and a wrong
        /// password, so these failures cannot be told apart from the response.
        /// </summary>
        private const string InvalidSignInMessage = "Invalid email or password";
        /// <summary>
        /// The upper limit that IsSignInEmail applies to an email address.
        /// </summary>
        private const int MaxSignInEmailLength = 100;

        public AuthService(
            ClinicDbContext context,
            TenantAccessor tenantAccessor,
            ITenantSubscriptionService tenantSubscriptionService)
        {
            _context = context;
            _tenantAccessor = tenantAccessor;
            _tenantSubscriptionService = tenantSubscriptionService;
        }

        /// <summary>
        /// The result carries only a message on failure. On success it holds a clinic-independent
        /// UserDto, and the caller picks a clinic afterwards with SelectTenantAsync.
        /// </summary>
        public async Task<LoginResponse> LoginAsync(LoginRequest request)
        {
            var normalizedEmail = request.Username?.Trim();
            if (string.IsNullOrWhiteSpace(normalizedEmail) || string.IsNullOrEmpty(request.Password))
            {
                return new LoginResponse { Message = InvalidSignInMessage };
            }

            var normalizedIdentity = normalizedEmail.ToUpperInvariant();
            // Query filters are bypassed because no clinic has been chosen yet, so accounts from
            // every clinic are searched; the query excludes soft-deleted accounts itself.
            var matchingUsers = _context.AppUsers.IgnoreQueryFilters()
                .Where(u => !u.IsDeleted && u.Email != null && u.Email.ToUpper() == normalizedIdentity);
            // Fetching two rows is enough to tell none, exactly one, and more than one apart.
            var matches = await matchingUsers.Take(2).ToListAsync();
            var user = matches.Count == 1 ? matches[0] : null;
            // The same email exists in more than one clinic. The request's TenantId is used first,
            // then a clinic looked up by TenantKey, and DefaultTenantId if neither gives an id.
            if (matches.Count > 1)
            {
                var tenantId = request.TenantId;
                if (tenantId is null && !string.IsNullOrWhiteSpace(request.TenantKey))
                {
                    tenantId = await _context.Tenants.Where(t => t.Key == request.TenantKey)
                        .Select(t => (Guid?)t.Id).FirstOrDefaultAsync();
                }

                // If zero or two accounts remain, user stays null and sign-in fails. For example,
                // three accounts share an email, no clinic is given, and one of them is in the
                // default clinic: that one is chosen.
                matches = await matchingUsers.Where(u => u.TenantId == (tenantId ?? TenantConstants.DefaultTenantId)).Take(2).ToListAsync();
                user = matches.Count == 1 ? matches[0] : null;
            }

            if (user == null)
            {
                return new LoginResponse { Success = false, Message = InvalidSignInMessage };
            }

            // These checks run before the password is verified, so a disabled or locked account
            // gets its own message for any password.
            if (!user.IsActive)
            {
                return new LoginResponse { Success = false, Message = "User account is disabled" };
            }

            // While the lockout is still running, the password is not checked and
            // FailedLoginAttempts does not grow.
            if (user.LockoutEnd.HasValue && user.LockoutEnd.Value > DateTime.UtcNow)
            {
                return new LoginResponse { Success = false, Message = "Account is locked. Please try again later." };
            }

            // An expired lockout resets the counter, so the user gets five fresh attempts. The
            // reset is saved by whichever SaveChangesAsync runs next.
            if (user.LockoutEnd.HasValue)
            {
                user.FailedLoginAttempts = 0;
                user.LockoutEnd = null;
            }

            if (!VerifyPassword(request.Password, user.PasswordHash))
            {
                // For example, a counter at 4 plus a wrong password becomes 5, and that sets a
                // 15-minute lockout. The counter stays at 5 until a successful sign-in, or until
                // the expired lockout resets it.
                user.FailedLoginAttempts++;
                if (user.FailedLoginAttempts >= 5)
                {
                    user.LockoutEnd = DateTime.UtcNow.AddMinutes(15);
                }
                // Saved even on failure, so the counter and the lockout persist.
                await _context.SaveChangesAsync();
                return new LoginResponse { Success = false, Message = InvalidSignInMessage };
            }

            // A hash that does not start with "$2" passed the SHA-256 check in VerifyPassword. It
            // is replaced with a BCrypt hash, which is written by the save below.
            if (!user.PasswordHash.StartsWith("$2"))
                user.PasswordHash = HashPassword(request.Password);

            user.FailedLoginAttempts = 0;
            user.LockoutEnd = null;
            user.LastLoginAt = DateTime.UtcNow;
            // Adds a membership row for the account's home clinic if none exists. Filters are
            // ignored and IsDeleted is not tested, so a soft-deleted row also counts as existing
            // and nothing is added.
            if (user.TenantId is Guid homeTenantId
                && !await _context.UserTenants.IgnoreQueryFilters()
                    .AnyAsync(ut => ut.UserId == user.Id && ut.MemberTenantId == homeTenantId))
            {
                _context.UserTenants.Add(new UserTenant
                {
                    UserId = user.Id,
                    MemberTenantId = homeTenantId,
                    TenantId = homeTenantId
                });
            }
            await _context.SaveChangesAsync();

            var response = new LoginResponse { Success = true, Message = "Login successful" };
            // Built without a clinic, so the user has no roles or permissions until a clinic is
            // selected.
            response.User = await GetAccountByIdAsync(user.Id);
            return response;
        }

        /// <summary>
        /// Returns null for an inactive or deleted account. IsActive is set to true because the
        /// query returns only active accounts.
        /// </summary>
        public async Task<UserDto?> GetAccountByIdAsync(Guid userId)
        {
            var user = await _context.AppUsers.IgnoreQueryFilters().AsNoTracking()
                .FirstOrDefaultAsync(u => u.Id == userId && u.IsActive && !u.IsDeleted);
            if (user is null) return null;

            var dto = new UserDto
            {
                Id = user.Id,
                Username = user.Username,
                DisplayName = user.DisplayName,
                Email = user.Email,
                IsActive = true,
                LastLoginAt = user.LastLoginAt,
                SessionsRevokedAt = user.SessionsRevokedAt,
                EmailVerified = await AccountEmailVerificationQueries.HasVerifiedEmailAsync(_context, user.Id)
            };

            // Lists every clinic where the user has a non-deleted membership, whatever that
            // clinic's own state.
            dto.AccessibleTenantIds = await _context.UserTenants.IgnoreQueryFilters()
                .Where(ut => ut.UserId == user.Id && !ut.IsDeleted)
                .Select(ut => ut.MemberTenantId)
                .ToListAsync();
            return dto;
        }

        /// <summary>
        /// Writes LastLoginAt at most once every five minutes. If the stored value is newer than
        /// that, the query returns nothing and the method writes nothing.
        /// </summary>
        public async Task RecordSignInAsync(Guid userId)
        {
            var recent = DateTime.UtcNow.AddMinutes(-5);
            var user = await _context.AppUsers.IgnoreQueryFilters().AsTracking()
                .FirstOrDefaultAsync(u => u.Id == userId && !u.IsDeleted && (u.LastLoginAt == null || u.LastLoginAt < recent));
            if (user is null)
            {
                return;
            }
            user.LastLoginAt = DateTime.UtcNow;
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Checks run in this order: verified email, the user's access to the clinic, subscription
        /// eligibility, then setup state. The first check that fails supplies the message.
        /// </summary>
        public async Task<LoginResponse> SelectTenantAsync(Guid userId, Guid tenantId)
        {
            if (!await AccountEmailVerificationQueries.HasVerifiedEmailAsync(_context, userId))
            {
                return new LoginResponse
                {
                    Message = "Verify your email before you create, join or enter a clinic"
                };
            }
            // GetUserForTenantAsync returning null means the user has no access to this clinic.
            var user = await GetUserForTenantAsync(userId, tenantId);
            if (user is null)
            {
                return new LoginResponse { Message = "You do not have access to this clinic." };
            }

            // Reads this clinic's status through GetAccessibleTenantsAsync. That method returns
            // only active, non-deleted clinics with a membership row, and it queries the
            // subscription status of every listed clinic.
            var tenant = (await GetAccessibleTenantsAsync(userId)).FirstOrDefault(t => t.Id == tenantId);
            if (tenant is null || !tenant.IsSubscriptionEligible)
            {
                return new LoginResponse { Message = tenant?.AccessMessage ?? "This clinic is not available." };
            }
            // A clinic that still needs setup can only be entered by a user holding the
            // Administrator role there.
            if (tenant.RequiresSetup && !user.Roles.Contains("Administrator"))
            {
                return new LoginResponse
                {
                    Message = "The clinic owner must finish clinic setup before you can enter."
                };
            }

            // The accessor is switched only after every check passes, and later calls on the same
            // accessor then work on this clinic.
            _tenantAccessor.SetTenant(tenant.Id, tenant.Key);
            return new LoginResponse { Success = true, User = user, Tenant = tenant };
        }

        /// <summary>
        /// Does no server-side work and completes at once.
        /// </summary>
        public Task LogoutAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only role assignments of the current clinic are included, down to their permissions, so
        /// MapToUserDtoAsync reports the roles and permissions for that clinic alone.
        /// </summary>
        public async Task<UserDto?> GetUserByIdAsync(Guid userId)
        {
            var user = await CurrentTenantUsers()
                .Include(u => u.UserRoles.Where(ur => ur.TenantId == _tenantAccessor.CurrentTenantId && !ur.IsDeleted)).ThenInclude(ur => ur.Role).ThenInclude(r => r.RolePermissions).ThenInclude(rp => rp.Permission)
                .FirstOrDefaultAsync(u => u.Id == userId && !u.IsDeleted);
            return user == null ? null : await MapToUserDtoAsync(user);
        }

        /// <summary>
        /// Returns false when no clinic is selected. Most management methods below call this first.
        /// </summary>
        public async Task<bool> IsClinicAdministratorAsync(Guid userId)
        {
            if (_tenantAccessor.CurrentTenantId is null) return false;
            var actor = await GetUserForTenantAsync(userId, _tenantAccessor.CurrentTenantId.Value);
            return actor?.Roles.Contains("Administrator") == true;
        }

        /// <summary>
        /// A caller who is not an administrator gets an empty list rather than an error.
        /// </summary>
        public async Task<List<UserDto>> GetAllUsersAsync(Guid actorUserId)
        {
            if (!await IsClinicAdministratorAsync(actorUserId)) return new();
            // includeInactive: true also lists accounts that CurrentTenantUsers would otherwise
            // leave out.
            var users = await CurrentTenantUsers(includeInactive: true)
                .Include(u => u.UserRoles.Where(ur => ur.TenantId == _tenantAccessor.CurrentTenantId && !ur.IsDeleted)).ThenInclude(ur => ur.Role)
                .Where(u => !u.IsDeleted)
                .OrderBy(u => u.DisplayName)
                .ToListAsync();
            var mappedUsers = new List<UserDto>(users.Count);
            foreach (var user in users)
            {
                var dto = await MapToUserDtoAsync(user);
                // Tells the UI whether the caller may edit this account's name, email and
                // password.
                dto.CanManageAccount = await CanManageAccountAsync(user, actorUserId);
                mappedUsers.Add(dto);
            }

            return mappedUsers;
        }

        /// <summary>
        /// Any failure returns null without a reason: the caller is not an administrator, a role or
        /// the employee is invalid, the employee is already linked, the email or name is bad, the
        /// password is short, or the email is taken.
        /// </summary>
        public async Task<UserDto?> CreateUserAsync(UserCreateDto dto, Guid actorUserId)
        {
            if (!await IsClinicAdministratorAsync(actorUserId) || !await ValidateUserRolesAsync(dto)
                || !await CanLinkEmployeeAsync(dto.EmployeeId, null)) return null;
            dto.Email = dto.Email?.Trim();
            if (!IsSignInEmail(dto.Email) || string.IsNullOrWhiteSpace(dto.DisplayName) || dto.Password.Length < 6)
                return null;

            // The username is the lower-cased email, and both are checked for uniqueness across
            // all clinics.
            var username = UsernameFor(dto.Email!);
            if (await EmailInUseAsync(dto.Email) || await UsernameInUseAsync(username)) return null;

            // The account's home clinic is the clinic currently selected.
            var user = new AppUser
            {
                TenantId = _tenantAccessor.CurrentTenantId,
                Username = username,
                PasswordHash = HashPassword(dto.Password),
                DisplayName = dto.DisplayName,
                Email = dto.Email,
                IsActive = true
            };
            _context.AppUsers.Add(user);
            // Distinct prevents two assignments of the same role from one request.
            foreach (var roleId in dto.RoleIds.Distinct())
                _context.UserRoles.Add(new UserRole { UserId = user.Id, RoleId = roleId });
            if (_tenantAccessor.CurrentTenantId is Guid homeTenantId)
                _context.UserTenants.Add(new UserTenant { UserId = user.Id, MemberTenantId = homeTenantId });
            // Links the chosen employee to the new account. The link is written by the same save
            // as the account.
            await LinkEmployeeAsync(user.Id, dto.EmployeeId);
            await _context.SaveChangesAsync();
            // Reloaded through GetUserByIdAsync so the result carries the role names and
            // permissions for the current clinic.
            return await GetUserByIdAsync(user.Id);
        }

        public async Task<bool> UpdateUserAsync(Guid userId, UserCreateDto dto, Guid actorUserId)
        {
            if (!await IsClinicAdministratorAsync(actorUserId) || !await ValidateUserRolesAsync(dto)
                || !await CanLinkEmployeeAsync(dto.EmployeeId, userId)) return false;
            var user = await CurrentTenantUsers(includeInactive: true).AsTracking().FirstOrDefaultAsync(u => u.Id == userId && !u.IsDeleted);
            if (user is null) return false;

            // Deleted rows are loaded too, so a role that was removed earlier is restored by
            // clearing IsDeleted instead of getting a second row.
            var existingRoles = await _context.UserRoles.Where(ur => ur.UserId == userId).ToListAsync();
            var adminRoleIds = await _context.Roles.Where(r => r.Name == "Administrator" && !r.IsDeleted).Select(r => r.Id).ToListAsync();
            // Administrator assignments cannot be removed through this form.
            if (existingRoles.Any(ur => !ur.IsDeleted && adminRoleIds.Contains(ur.RoleId) && !dto.RoleIds.Contains(ur.RoleId)))
                return false;

            // A blank email becomes null. For an account the caller can manage, IsSignInEmail then
            // rejects it, so the update requires an email.
            dto.Email = string.IsNullOrWhiteSpace(dto.Email) ? null : dto.Email.Trim();

            // When the caller cannot manage the account, only roles and the employee link may
            // change. Any difference in name or email, or any password given, rejects the whole
            // update.
            var canManageAccount = await CanManageAccountAsync(user, actorUserId);
            if (!canManageAccount && (user.DisplayName != dto.DisplayName || user.Email != dto.Email || !string.IsNullOrEmpty(dto.Password)))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(dto.DisplayName)) return false;
            var emailChanged = !string.Equals(dto.Email, user.Email, StringComparison.OrdinalIgnoreCase);
            if (canManageAccount && (!IsSignInEmail(dto.Email) || (emailChanged && (await EmailInUseAsync(dto.Email, userId) || await UsernameInUseAsync(UsernameFor(dto.Email!), userId)))))
                return false;
            if (canManageAccount)
            {
                if (!string.IsNullOrEmpty(dto.Password) && dto.Password.Length < 6) return false;
                if (emailChanged) user.Username = UsernameFor(dto.Email!);
                user.DisplayName = dto.DisplayName;
                user.Email = dto.Email;
                if (!string.IsNullOrEmpty(dto.Password)) user.PasswordHash = HashPassword(dto.Password);
            }

            // Each existing row's flag is set from the request: rows named in it are restored, and
            // all other rows are soft-deleted.
            foreach (var role in existingRoles) role.IsDeleted = !dto.RoleIds.Contains(role.RoleId);
            // New rows are added only for role ids that have no row at all, deleted or not.
            foreach (var roleId in dto.RoleIds.Distinct().Except(existingRoles.Select(ur => ur.RoleId)))
                _context.UserRoles.Add(new UserRole { UserId = user.Id, RoleId = roleId });
            await LinkEmployeeAsync(user.Id, dto.EmployeeId);

            await _context.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Soft-deletes the user's membership in the current clinic, not the account. A user with
        /// an active Administrator assignment cannot be removed.
        /// </summary>
        public async Task<bool> DeleteUserAsync(Guid userId, Guid actorUserId)
        {
            if (!await IsClinicAdministratorAsync(actorUserId) || await HasAdministratorAssignmentAsync(userId)) return false;
            var user = await CurrentMembershipAsync(userId);
            if (user is null || user.IsDeleted) return false;
            user.IsDeleted = true;
            // Every role assignment row the query returns for the user is soft-deleted along with
            // the membership.
            foreach (var assignment in await _context.UserRoles.Where(ur => ur.UserId == userId).ToListAsync())
                assignment.IsDeleted = true;
            await _context.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Only the account owner can change the password, and the new one must be at least 6
        /// characters and differ from the current one.
        /// </summary>
        public async Task<bool> ChangePasswordAsync(ChangePasswordDto dto, Guid actorUserId, Guid? currentSessionId = null)
        {
            if (dto.UserId != actorUserId
                || string.IsNullOrEmpty(dto.CurrentPassword) || string.IsNullOrEmpty(dto.NewPassword)
                || dto.NewPassword.Length < 6 || dto.NewPassword == dto.CurrentPassword)
            {
                return false;
            }
            var user = await CurrentTenantUsers().AsTracking().FirstOrDefaultAsync(u => u.Id == dto.UserId);
            if (user is null || user.IsDeleted || !user.IsActive) return false;
            if (!VerifyPassword(dto.CurrentPassword, user.PasswordHash)) return false;

            var now = DateTime.UtcNow;
            user.PasswordHash = HashPassword(dto.NewPassword);
            user.ModifiedAt = now;
            // Sets SessionsRevokedAt and revokes every unrevoked refresh token of the user whose
            // FamilyId differs from currentSessionId.
            if (dto.SignOutOtherSessions)
            {
                user.SessionsRevokedAt = now;
                var otherSessions = await _context.ClientRefreshTokens
                    .Where(t => t.UserId == user.Id && t.RevokedAt == null && t.FamilyId != currentSessionId)
                    .ToListAsync();
                foreach (var session in otherSessions)
                {
                    session.RevokedAt = now;
                    session.RevocationReason = "Signed out after a password change";
                }
            }
            // The audit entry is written in the same save as the password change.
            _context.Set<AuditLog>().Add(new AuditLog
            {
                UserId = user.Id,
                UserName = user.Username,
                Action = AuditAction.Update,
                EntityType = nameof(AppUser),
                EntityId = user.Id,
                Description = dto.SignOutOtherSessions ? "Password changed; other sessions signed out" : "Password changed",
                Timestamp = now,
            });
            await _context.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Needs no current password. It also clears the lockout, and it only works on accounts
        /// that CanManageAccountAsync allows this caller to manage.
        /// </summary>
        public async Task<bool> ResetPasswordAsync(Guid userId, string newPassword, Guid actorUserId)
        {
            if (!await IsClinicAdministratorAsync(actorUserId) || newPassword.Length < 6) return false;
            var user = await CurrentTenantUsers().AsTracking().FirstOrDefaultAsync(u => u.Id == userId);
            if (user is null || !await CanManageAccountAsync(user, actorUserId)) return false;
            user.PasswordHash = HashPassword(newPassword);
            user.FailedLoginAttempts = 0;
            user.LockoutEnd = null;
            user.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Flips the same membership flag that DeleteUserAsync sets, so calling it on a removed
        /// membership restores it. The account's own IsActive does not change.
        /// </summary>
        public async Task<bool> ToggleUserActiveAsync(Guid userId, Guid actorUserId)
        {
            if (!await IsClinicAdministratorAsync(actorUserId) || await HasAdministratorAssignmentAsync(userId)) return false;
            var user = await CurrentMembershipAsync(userId);
            if (user is null) return false;
            user.IsDeleted = !user.IsDeleted;
            await _context.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// UserCount counts only role assignments that are not soft-deleted.
        /// </summary>
        public async Task<List<RoleDto>> GetAllRolesAsync(Guid actorUserId)
        {
            if (!await IsClinicAdministratorAsync(actorUserId)) return new();
            var roles = await _context.Roles
                .Include(r => r.UserRoles)
                .Include(r => r.RolePermissions).ThenInclude(rp => rp.Permission)
                .Where(r => !r.IsDeleted)
                .OrderBy(r => r.Name).ToListAsync();
            return roles.Select(r => new RoleDto
            {
                Id = r.Id,
                Name = r.Name,
                Description = r.Description,
                IsSystem = r.IsSystem,
                UserCount = r.UserRoles.Count(ur => !ur.IsDeleted),
                Permissions = r.RolePermissions.Where(rp => !rp.IsDeleted && rp.Permission?.IsDeleted == false).Select(rp => rp.Permission.Code).ToList()
            }).ToList();
        }

        public async Task<RoleDto?> GetRoleByIdAsync(Guid roleId, Guid actorUserId)
        {
            if (!await IsClinicAdministratorAsync(actorUserId)) return null;
            var role = await _context.Roles
                .Include(r => r.UserRoles)
                .Include(r => r.RolePermissions).ThenInclude(rp => rp.Permission)
                .FirstOrDefaultAsync(r => r.Id == roleId && !r.IsDeleted);
            if (role == null) return null;

            return new RoleDto
            {
                Id = role.Id,
                Name = role.Name,
                Description = role.Description,
                IsSystem = role.IsSystem,
                UserCount = role.UserRoles.Count,
                Permissions = role.RolePermissions.Where(rp => !rp.IsDeleted && rp.Permission?.IsDeleted == false).Select(rp => rp.Permission?.Code ?? "").Where(c => !string.IsNullOrEmpty(c)).ToList()
            };
        }

        /// <summary>
        /// Role names must be unique among non-deleted roles, compared as the database compares the
        /// strings.
        /// </summary>
        public async Task<RoleDto?> CreateRoleAsync(string name, string description, List<Guid> permissionIds, Guid actorUserId)
        {
            if (!await IsClinicAdministratorAsync(actorUserId) || !await ValidatePermissionsAsync(permissionIds) || string.IsNullOrWhiteSpace(name)) return null;
            if (await _context.Roles.AnyAsync(r => r.Name == name && !r.IsDeleted))
                return null;

            var role = new Role
            {
                Name = name,
                Description = description,
                IsSystem = false
            };

            _context.Roles.Add(role);

            // The loop is skipped when permissionIds is null, so the role is created with no
            // permissions.
            if (permissionIds != null)
            {
                foreach (var permId in permissionIds.Distinct())
                {
                    _context.RolePermissions.Add(new RolePermission
                    {
                        RoleId = role.Id,
                        PermissionId = permId
                    });
                }
            }

            await _context.SaveChangesAsync();

            // The result is read back through GetRoleByIdAsync, which checks the caller's
            // administrator status again.
            return await GetRoleByIdAsync(role.Id, actorUserId);
        }

        public async Task<bool> UpdateRoleAsync(Guid roleId, string name, string description, List<Guid> permissionIds, Guid actorUserId)
        {
            if (!await IsClinicAdministratorAsync(actorUserId) || !await ValidatePermissionsAsync(permissionIds) || string.IsNullOrWhiteSpace(name)) return false;
            var role = await _context.Roles.Include(r => r.RolePermissions).FirstOrDefaultAsync(r => r.Id == roleId && !r.IsDeleted);
            if (role == null) return false;
            // System roles keep their names, and the administrator role cannot be edited.
            if (role.IsSystem && (role.Name == "Administrator" || name != role.Name)) return false;
            // The new name must not be used by another non-deleted role.
            if (await _context.Roles.AnyAsync(r => r.Name == name && r.Id != roleId && !r.IsDeleted)) return false;

            role.Name = name;
            role.Description = description;
            role.ModifiedAt = DateTime.UtcNow;

            // With null the permissions stay as they are; an empty list soft-deletes all of them.
            if (permissionIds != null)
            {
                foreach (var existingPerm in role.RolePermissions)
                {
                    // The same restore-or-delete pattern as the role assignments in
                    // UpdateUserAsync.
                    existingPerm.IsDeleted = !permissionIds.Contains(existingPerm.PermissionId);
                }

                // Only permission ids with no existing row get a new row.
                foreach (var permId in permissionIds.Distinct().Except(role.RolePermissions.Select(rp => rp.PermissionId)))
                {
                    _context.RolePermissions.Add(new RolePermission
                    {
                        RoleId = role.Id,
                        PermissionId = permId
                    });
                }
            }

            await _context.SaveChangesAsync();
            return true;
        }

        public async Task<bool> DeleteRoleAsync(Guid roleId, Guid actorUserId)
        {
            if (!await IsClinicAdministratorAsync(actorUserId)) return false;
            var role = await _context.Roles.Include(r => r.UserRoles).FirstOrDefaultAsync(r => r.Id == roleId && !r.IsDeleted);
            if (role == null) return false;

            // System roles, and roles that still have an active assignment, cannot be deleted.
            if (role.IsSystem) return false;
            if (role.UserRoles.Any(ur => !ur.IsDeleted)) return false;

            role.IsDeleted = true;
            role.ModifiedAt = DateTime.UtcNow;

            await _context.SaveChangesAsync();
            return true;
        }

        public async Task<List<PermissionDto>> GetAllPermissionsAsync(Guid actorUserId)
        {
            if (!await IsClinicAdministratorAsync(actorUserId)) return new();

            // Ensures a Permission row exists for each grantable code before listing them. A new
            // row takes the code as its Name and the text before the first dot as its Module, so
            // "a.b" gets Module "a".
            var codes = ClinicRoleDefaults.GrantablePermissions.ToList();
            // Filters are ignored here, so a soft-deleted code counts as existing and is not
            // created again. The query below then leaves it out.
            var existing = await _context.Permissions.IgnoreQueryFilters().Where(p => codes.Contains(p.Code)).Select(p => p.Code).ToListAsync();
            var missing = codes.Except(existing).ToList();
            if (missing.Count > 0)
            {
                foreach (var code in missing) _context.Permissions.Add(new Permission { Code = code, Name = code, Module = code.Split('.')[0] });
                await _context.SaveChangesAsync();
            }

            // Only grantable codes are listed, sorted by module and then by name.
            var permissions = await _context.Permissions
                .Where(p => !p.IsDeleted && codes.Contains(p.Code)).OrderBy(p => p.Module).ThenBy(p => p.Name).ToListAsync();
            return permissions.Select(p => new PermissionDto
            {
                Id = p.Id,
                Name = p.Name,
                Code = p.Code,
                Module = p.Module,
                Description = p.Description
            }).ToList();
        }

        /// <summary>
        /// Needs a selected clinic and a user with access to it.
        /// </summary>
        public async Task<bool> HasPermissionAsync(Guid userId, string permissionCode)
        {
            if (_tenantAccessor.CurrentTenantId is null) return false;
            var user = await GetUserForTenantAsync(userId, _tenantAccessor.CurrentTenantId.Value);
            if (user == null) return false;

            // For "billing.edit" the check accepts "*", "billing.*" or "billing.edit". A code
            // without a dot, such as "x", checks for "x.*".
            var wildcardCode = permissionCode.Split('.')[0] + ".*";
            return user.Permissions.Contains("*") || user.Permissions.Contains(wildcardCode) || user.Permissions.Contains(permissionCode);
        }

        /// <summary>
        /// Lists the active clinics where the user has a non-deleted membership, sorted by name,
        /// and marks on each one whether the user is its administrator and whether its subscription
        /// allows entry.
        /// </summary>
        public async Task<List<TenantDto>> GetAccessibleTenantsAsync(Guid userId)
        {
            var clinics = await _context.UserTenants.IgnoreQueryFilters()
                .Where(ut => ut.UserId == userId && !ut.IsDeleted)
                .Join(_context.Tenants.IgnoreQueryFilters(), ut => ut.MemberTenantId, tenant => tenant.Id, (_, tenant) => tenant)
                .Where(tenant => tenant.IsActive && !tenant.IsDeleted)
                .OrderBy(tenant => tenant.Name)
                .Select(tenant => new TenantDto
                {
                    Id = tenant.Id,
                    Key = tenant.Key,
                    Name = tenant.Name,
                    Description = tenant.Description,
                    IsActive = tenant.IsActive,
                })
                .ToListAsync();
            // The clinics where the user holds a non-deleted Administrator role, read from the
            // assignment's TenantId.
            var administeredTenantIds = await _context.UserRoles.IgnoreQueryFilters()
                .Where(ur => ur.UserId == userId && !ur.IsDeleted && ur.Role != null && !ur.Role.IsDeleted && ur.Role.Name == "Administrator")
                .Select(ur => ur.TenantId)
                .ToListAsync();
            foreach (var clinic in clinics)
            {
                clinic.IsAdministrator = administeredTenantIds.Contains(clinic.Id);
                // One subscription lookup is made per clinic, one after another.
                var access = await _tenantSubscriptionService.GetAccessStatusAsync(clinic.Id);
                // A clinic is eligible only when the lookup is valid and its response says
                // IsEligible. A missing response means not eligible.
                clinic.IsSubscriptionEligible = access.Valid && access.Response?.IsEligible == true;
                clinic.SubscriptionAccessExpiresAt = access.Response?.AccessExpiresAt;
                clinic.RequiresSetup = access.Response?.RequiresSetup == true;
                // Ineligible clinics get the service's reason, or a general message when there is
                // none.
                clinic.AccessMessage = clinic.IsSubscriptionEligible ? null
                    : access.Response?.Reason ?? "The clinic subscription could not be validated.";
            }
            return clinics;
        }

        /// <summary>
        /// An administrator can only grant access to the currently selected clinic, and only to an
        /// active, non-deleted account.
        /// </summary>
        public async Task<bool> GrantTenantAccessAsync(Guid userId, Guid tenantId, Guid actorUserId)
        {
            if (tenantId != _tenantAccessor.CurrentTenantId || !await IsClinicAdministratorAsync(actorUserId)) return false;
            if (!await _context.AppUsers.IgnoreQueryFilters().AnyAsync(u => u.Id == userId && u.IsActive && !u.IsDeleted))
            {
                return false;
            }
            // An existing active membership returns true and changes nothing.
            if (await _context.UserTenants.IgnoreQueryFilters().AnyAsync(ut => ut.UserId == userId && ut.MemberTenantId == tenantId && !ut.IsDeleted))
            {
                return true;
            }
            // A soft-deleted membership is restored rather than a second row being added.
            var assignment = await CurrentMembershipAsync(userId);
            if (assignment is not null) assignment.IsDeleted = false;
            else _context.UserTenants.Add(new UserTenant { UserId = userId, TenantId = tenantId, MemberTenantId = tenantId });
            await _context.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Rejects null, blank or over-long input, then applies the DataAnnotations email format
        /// check.
        /// </summary>
        private static bool IsSignInEmail(string? email)
        {
            return !string.IsNullOrWhiteSpace(email)
                && email.Length <= MaxSignInEmailLength
                && new EmailAddressAttribute().IsValid(email);
        }

        private static string UsernameFor(string email) => email.Trim().ToLowerInvariant();

        /// <summary>
        /// The update path passes the user's own id so the user is not counted as a conflict. With
        /// null, no user is left out.
        /// </summary>
        private Task<bool> UsernameInUseAsync(string username, Guid? exceptUserId = null) =>
            _context.AppUsers.IgnoreQueryFilters().AnyAsync(u => !u.IsDeleted && u.Id != exceptUserId && u.Username == username);

        /// <summary>
        /// A blank email is never reported as in use. Otherwise the comparison ignores case, the
        /// same way LoginAsync does.
        /// </summary>
        private Task<bool> EmailInUseAsync(string? email, Guid? exceptUserId = null)
        {
            if (string.IsNullOrWhiteSpace(email)) return Task.FromResult(false);
            var normalized = email.Trim().ToUpperInvariant();
            return _context.AppUsers.IgnoreQueryFilters().AnyAsync(u => !u.IsDeleted && u.Id != exceptUserId
                && u.Email != null && u.Email.ToUpper() == normalized);
        }

        /// <summary>
        /// Also returns soft-deleted memberships; callers check or change IsDeleted themselves.
        /// </summary>
        private Task<UserTenant?> CurrentMembershipAsync(Guid userId) =>
            _context.UserTenants.IgnoreQueryFilters().FirstOrDefaultAsync(ut =>
                ut.UserId == userId && ut.MemberTenantId == _tenantAccessor.CurrentTenantId);

        private Task<bool> HasAdministratorAssignmentAsync(Guid userId) =>
            _context.UserRoles.AnyAsync(ur => ur.UserId == userId && !ur.IsDeleted
                && ur.Role != null && !ur.Role.IsDeleted && ur.Role.Name == "Administrator");

        /// <summary>
        /// A TenantId other than the selected clinic is rejected. If both are null, or they match,
        /// the check continues.
        /// </summary>
        private async Task<bool> ValidateUserRolesAsync(UserCreateDto dto)
        {
            if (dto.TenantId is not null && dto.TenantId != _tenantAccessor.CurrentTenantId) return false;
            // Every requested role must be an active role in this clinic.
            var roleIds = dto.RoleIds.Distinct().ToList();
            // Duplicates are removed before counting, so [A, A, B] passes when A and B exist and
            // are not deleted, because 2 equals 2.
            var validRoles = await _context.Roles.CountAsync(r => roleIds.Contains(r.Id) && !r.IsDeleted);
            // A given employee id must also point to an employee that is not deleted.
            return validRoles == roleIds.Count && (dto.EmployeeId is null || await _context.Employees.AnyAsync(e => e.Id == dto.EmployeeId && !e.IsDeleted));
        }

        /// <summary>
        /// Null means "no change" and passes. Otherwise every distinct id must name a non-deleted
        /// permission.
        /// </summary>
        private async Task<bool> ValidatePermissionsAsync(List<Guid>? permissionIds)
        {
            if (permissionIds is null) return true;
            var ids = permissionIds.Distinct().ToList();
            return await _context.Permissions.CountAsync(p => ids.Contains(p.Id) && !p.IsDeleted) == ids.Count;
        }

        /// <summary>
        /// "This clinic alone" means the home TenantId is the selected clinic and the user has no
        /// membership row for any other clinic. Soft-deleted rows elsewhere also count, since
        /// IsDeleted is not tested.
        /// </summary>
        private async Task<bool> CanManageAccountAsync(AppUser user, Guid actorUserId)
        {
            // Users manage their own account; other accounts only when they belong to this clinic alone.
            return user.Id == actorUserId || (user.TenantId == _tenantAccessor.CurrentTenantId
                && !await _context.UserTenants.IgnoreQueryFilters().AnyAsync(ut => ut.UserId == user.Id && ut.MemberTenantId != _tenantAccessor.CurrentTenantId));
        }

        // A clinic must keep at most one login account per employee employment record.
        private async Task<bool> CanLinkEmployeeAsync(Guid? employeeId, Guid? userId)
        {
            // A null employee id always passes. Otherwise the employee must not be deleted and
            // must be unlinked or already linked to this user.
            return employeeId is null || await _context.Employees.AnyAsync(e => e.Id == employeeId
                && !e.IsDeleted && (e.UserId == null || e.UserId == userId));
        }

        /// <summary>
        /// Loads the employees linked to the user together with the chosen one. The chosen employee
        /// is linked and every other one is unlinked, so a null employeeId removes all links. The
        /// caller saves the change.
        /// </summary>
        private async Task LinkEmployeeAsync(Guid userId, Guid? employeeId)
        {
            var employees = await _context.Employees.Where(e => e.UserId == userId || e.Id == employeeId).ToListAsync();
            foreach (var employee in employees)
                employee.UserId = employee.Id == employeeId ? userId : null;
        }

        private async Task<UserDto> MapToUserDtoAsync(AppUser user)
        {
            // The clinic comes from the accessor, not from the account's home TenantId.
            var tenant = _tenantAccessor.CurrentTenantId is null ? null : await _context.Tenants.IgnoreQueryFilters().FirstOrDefaultAsync(t => t.Id == _tenantAccessor.CurrentTenantId);
            var accessibleTenantIds = await _context.UserTenants.IgnoreQueryFilters().Where(ut => ut.UserId == user.Id && !ut.IsDeleted).Select(ut => ut.MemberTenantId).ToListAsync();
            var dto = MapToUserDto(user, tenant, accessibleTenantIds);
            // The account counts as active only if it is active and has a non-deleted membership
            // in the selected clinic. With no clinic selected, the id is compared with Guid.Empty.
            dto.IsActive = user.IsActive && accessibleTenantIds.Contains(_tenantAccessor.CurrentTenantId ?? Guid.Empty);
            // The linked employee is looked up only when a clinic is selected.
            if (tenant is not null)
            {
                var employee = await _context.Employees.AsNoTracking()
                    .Where(e => e.UserId == user.Id && !e.IsDeleted)
                    .Select(e => new { e.Id, e.Name })
                    .FirstOrDefaultAsync();
                dto.EmployeeId = employee?.Id;
                dto.EmployeeName = employee?.Name;
            }
            return dto;
        }

        private static UserDto MapToUserDto(AppUser user, Tenant? tenant, List<Guid> accessibleTenantIds)
        {
            // Permissions come from every non-deleted role with a non-deleted permission.
            // Duplicate and empty codes are removed, so two roles granting the same code list it
            // once.
            var permissions = user.UserRoles.Where(ur => !ur.IsDeleted && ur.Role?.IsDeleted == false)
                .SelectMany(ur => ur.Role.RolePermissions).Where(rp => !rp.IsDeleted && rp.Permission?.IsDeleted == false)
                .Select(rp => rp.Permission.Code).Where(c => !string.IsNullOrEmpty(c)).Distinct().ToList();
            return new UserDto
            {
                Id = user.Id,
                TenantId = tenant?.Id,
                TenantKey = tenant?.Key,
                TenantName = tenant?.Name,
                Username = user.Username,
                DisplayName = user.DisplayName,
                Email = user.Email,
                IsActive = user.IsActive,
                LastLoginAt = user.LastLoginAt,
                SessionsRevokedAt = user.SessionsRevokedAt,
                Roles = user.UserRoles.Where(ur => !ur.IsDeleted && ur.Role?.IsDeleted == false).Select(ur => ur.Role.Name).Distinct().ToList(),
                Permissions = permissions,
                AccessibleTenantIds = accessibleTenantIds
            };
        }

        /// <summary>
        /// BCrypt with a work factor of 12. Its output starts with "$2", which LoginAsync and
        /// VerifyPassword use to tell it apart from the older hashes.
        /// </summary>
        internal static string HashPassword(string password)
        {
            return BCrypt.Net.BCrypt.HashPassword(password, 12);
        }

        /// <summary>
        /// BCrypt hashes are checked with BCrypt.
        /// </summary>
        private static bool VerifyPassword(string password, string hash)
        {
            if (hash.StartsWith("$2"))
            {
                return BCrypt.Net.BCrypt.Verify(password, hash);
            }

            // Any other value is treated as the Base64 form of the SHA-256 hash of the UTF-8
            // password, compared exactly.
            using var sha256 = SHA256.Create();
            var legacyHash = Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(password)));
            return legacyHash == hash;
        }
    }
}
