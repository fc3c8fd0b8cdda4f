/*
 * Authenticates platform administrators against BCrypt hashes stored through the server database
 * context, and creates a first administrator from configuration when no admin rows exist.
 * LoginAsync checks, in order, that the account exists, that it is active, that it is not locked
 * and that the password matches. A wrong password raises a failure counter, and from the fifth
 * failure on the account is locked for 15 minutes. A successful login resets the counter and the
 * lockout and records the login time. EnsureSeedAdminAsync does nothing once any admin row exists.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace ValmeRex.Services.Implementations;

public class PlatformAdminAuthService : IPlatformAdminAuthService
{
    private readonly ServerDbContext _context;
    private readonly IConfiguration _configuration;

    public PlatformAdminAuthService(ServerDbContext context, IConfiguration configuration)
    {
        _context = context;
        _configuration = configuration;
    }

    public async Task<PlatformAdminLoginResponse> LoginAsync(PlatformAdminLoginRequest request, CancellationToken cancellationToken = default)
    {
        // Soft-deleted accounts are excluded, so their usernames fail like unknown ones.
        var admin = await _context.PlatformAdmins
            .FirstOrDefaultAsync(a => a.Username == request.Username && !a.IsDeleted, cancellationToken);

        if (admin == null)
        {
            // Uses the same message as a wrong password, so the response does not reveal whether
            // the username exists.
            return new PlatformAdminLoginResponse { Success = false, Message = "Invalid username or password" };
        }

        if (!admin.IsActive)
        {
            return new PlatformAdminLoginResponse { Success = false, Message = "Account is disabled" };
        }

        // Lockout is checked before the password, so even a correct password is refused while
        // locked, and the counter is left unchanged.
        if (admin.LockoutEnd.HasValue && admin.LockoutEnd > DateTime.UtcNow)
        {
            return new PlatformAdminLoginResponse { Success = false, Message = "Account is locked. Please try again later." };
        }

        if (!VerifyPassword(request.Password, admin.PasswordHash))
        {
            admin.FailedLoginAttempts++;
            // The counter is never reset when a lockout expires. After five failures, each further
            // wrong password sets a new 15-minute lockout from now.
            if (admin.FailedLoginAttempts >= 5)
            {
                admin.LockoutEnd = DateTime.UtcNow.AddMinutes(15);
            }
            await _context.SaveChangesAsync(cancellationToken);
            return new PlatformAdminLoginResponse { Success = false, Message = "Invalid username or password" };
        }

        admin.FailedLoginAttempts = 0;
        admin.LockoutEnd = null;
        admin.LastLoginAt = DateTime.UtcNow;
        await _context.SaveChangesAsync(cancellationToken);

        return new PlatformAdminLoginResponse
        {
            Success = true,
            Message = "Login successful",
            Admin = MapToDto(admin)
        };
    }

    public async Task EnsureSeedAdminAsync(CancellationToken cancellationToken = default)
    {
        // AnyAsync counts every row, including soft-deleted ones, so the seed runs only on an
        // empty table.
        var hasAny = await _context.PlatformAdmins.AnyAsync(cancellationToken);
        if (hasAny)
        {
            return;
        }

        var seedUsername = _configuration["PlatformAdmin:SeedUsername"];
        var seedPassword = _configuration["PlatformAdmin:SeedPassword"];

        // If either setting is missing, the method returns without creating anything and without
        // reporting an error.
        if (string.IsNullOrWhiteSpace(seedUsername) || string.IsNullOrWhiteSpace(seedPassword))
        {
            return;
        }

        var admin = new PlatformAdmin
        {
            Username = seedUsername,
            PasswordHash = HashPassword(seedPassword),
            DisplayName = "Platform Administrator",
            IsActive = true
        };

        _context.PlatformAdmins.Add(admin);
        await _context.SaveChangesAsync(cancellationToken);
    }

    private static PlatformAdminDto MapToDto(PlatformAdmin admin) => new()
    {
        Id = admin.Id,
        Username = admin.Username,
        DisplayName = admin.DisplayName,
        Email = admin.Email,
        IsActive = admin.IsActive,
        LastLoginAt = admin.LastLoginAt
    };

    /// <summary>
    /// A work factor of 12 is used, and the salt is generated into the resulting hash string, which
    /// Verify reads back.
    /// </summary>
    private static string HashPassword(string password) => BCrypt.Net.BCrypt.HashPassword(password, 12);
    private static bool VerifyPassword(string password, string hash) => BCrypt.Net.BCrypt.Verify(password, hash);
}
