using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Implementations
{
    public partial class AuthService
    {
        /// <summary>
        /// Creates an account that belongs to no clinic yet. It gets no session here; the caller
        /// sends it to onboarding to create, join or enter a clinic.
        /// </summary>
        public async Task<LoginResponse> RegisterAsync(RegisterRequest request)
        {
            var email = request.Email?.Trim();
            if (!IsSignInEmail(email))
            {
                return new LoginResponse { Message = "Enter a valid email address" };
            }
            if (string.IsNullOrWhiteSpace(request.DisplayName))
            {
                return new LoginResponse { Message = "Enter your name" };
            }
            if (string.IsNullOrEmpty(request.Password) || request.Password.Length < 6)
            {
                return new LoginResponse { Message = "The password must have at least 6 characters" };
            }

            // Email and username are unique across all clinics, as in CreateUserAsync.
            var username = UsernameFor(email!);
            if (await EmailInUseAsync(email) || await UsernameInUseAsync(username))
            {
                return new LoginResponse { Message = EmailInUseMessage };
            }

            var user = new AppUser
            {
                TenantId = null,
                Username = username,
                PasswordHash = HashPassword(request.Password),
                DisplayName = request.DisplayName.Trim(),
                Email = email,
                IsActive = true
            };
            _context.AppUsers.Add(user);
            await _context.SaveChangesAsync();

            return new LoginResponse
            {
                Success = true,
                Message = "Account created",
                User = await GetAccountByIdAsync(user.Id)
            };
        }

        /// <summary>
        /// The active account with its roles and permissions in one clinic, or null when the
        /// account has no live membership there.
        /// </summary>
        public async Task<UserDto?> GetUserForTenantAsync(Guid userId, Guid tenantId)
        {
            var isMember = await _context.UserTenants.IgnoreQueryFilters()
                .AnyAsync(ut => ut.UserId == userId && ut.MemberTenantId == tenantId && !ut.IsDeleted);
            if (!isMember) return null;

            var user = await _context.AppUsers.IgnoreQueryFilters().AsNoTracking()
                .Include(u => u.UserRoles.Where(ur => ur.TenantId == tenantId && !ur.IsDeleted)).ThenInclude(ur => ur.Role).ThenInclude(r => r.RolePermissions).ThenInclude(rp => rp.Permission)
                .FirstOrDefaultAsync(u => u.Id == userId && u.IsActive && !u.IsDeleted);
            if (user is null) return null;

            var tenant = await _context.Tenants.IgnoreQueryFilters().AsNoTracking()
                .FirstOrDefaultAsync(t => t.Id == tenantId);
            var accessibleTenantIds = await _context.UserTenants.IgnoreQueryFilters()
                .Where(ut => ut.UserId == userId && !ut.IsDeleted)
                .Select(ut => ut.MemberTenantId)
                .ToListAsync();
            var dto = MapToUserDto(user, tenant, accessibleTenantIds);
            dto.EmailVerified = await AccountEmailVerificationQueries.HasVerifiedEmailAsync(_context, userId);
            // The account's staff record in this clinic, as MapToUserDtoAsync gives it.
            var employee = await _context.Employees.IgnoreQueryFilters().AsNoTracking()
                .Where(e => e.UserId == userId && e.TenantId == tenantId && !e.IsDeleted)
                .Select(e => new { e.Id, e.Name })
                .FirstOrDefaultAsync();
            dto.EmployeeId = employee?.Id;
            dto.EmployeeName = employee?.Name;
            return dto;
        }

        /// <summary>
        /// Accounts that are members of the current clinic. By default only active accounts with
        /// a live membership; includeInactive also returns deactivated accounts and memberships
        /// removed by DeleteUserAsync or ToggleUserActiveAsync.
        /// </summary>
        private IQueryable<AppUser> CurrentTenantUsers(bool includeInactive = false)
        {
            var tenantId = _tenantAccessor.CurrentTenantId;
            var memberships = _context.UserTenants.IgnoreQueryFilters()
                .Where(ut => ut.MemberTenantId == tenantId && (includeInactive || !ut.IsDeleted));
            return _context.AppUsers.IgnoreQueryFilters()
                .Where(u => memberships.Any(ut => ut.UserId == u.Id) && (includeInactive || u.IsActive));
        }
    }
}
