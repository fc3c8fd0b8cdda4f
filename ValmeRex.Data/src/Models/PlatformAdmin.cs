/*
 * A platform administrator login: username, display name, password hash, and the counters for
 * failed attempts and lockout end.
 */
namespace ValmeRex.Data.Models
{
    public class PlatformAdmin : BaseEntity
    {
        public string Username { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string? Email { get; set; }
        public string PasswordHash { get; set; } = string.Empty;
        /// <summary>
        /// IsActive starts false on a new instance.
        /// </summary>
        public bool IsActive { get; set; }
        public DateTime? LastLoginAt { get; set; }
        public int FailedLoginAttempts { get; set; }
        public DateTime? LockoutEnd { get; set; }
    }
}
