namespace ValmeRex.Services.DTOs;

public class UserDto
{
    public Guid Id { get; set; }
    public string Username { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string? Email { get; set; }
    public bool EmailVerified { get; set; }
    public bool IsActive { get; set; }
    public DateTime? LastLoginAt { get; set; }
    public DateTime? SessionsRevokedAt { get; set; }

    /// <summary>The clinic the user is viewed in, if any.</summary>
    public Guid? TenantId { get; set; }
    public string? TenantKey { get; set; }
    public string? TenantName { get; set; }

    public List<string> Roles { get; set; } = new();
    /// <summary>Permission codes granted through the user's live roles.</summary>
    public List<string> Permissions { get; set; } = new();
    public List<Guid> AccessibleTenantIds { get; set; } = new();

    public Guid? EmployeeId { get; set; }
    public string? EmployeeName { get; set; }
    /// <summary>Whether the acting administrator may edit this account's sign-in fields.</summary>
    public bool CanManageAccount { get; set; }
}

public class UserCreateDto
{
    public string DisplayName { get; set; } = string.Empty;
    /// <summary>The sign-in email; blank is stored as null.</summary>
    public string? Email { get; set; }
    /// <summary>At least 6 characters when creating; on update a blank password keeps the current one.</summary>
    public string Password { get; set; } = string.Empty;
    public Guid? EmployeeId { get; set; }
    public List<Guid> RoleIds { get; set; } = new();
    /// <summary>When set, must be the current clinic.</summary>
    public Guid? TenantId { get; set; }
}
