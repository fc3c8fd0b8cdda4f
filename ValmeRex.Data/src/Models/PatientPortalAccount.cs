/*
 * Holds a patient's portal login: email, password hash, verification and active flags and last
 * login time.
 */
namespace ValmeRex.Data.Models
{
    public class PatientPortalAccount : BaseEntity
    {
        public Guid PatientId { get; set; }
        public string Email { get; set; } = string.Empty;
        public string PasswordHash { get; set; } = string.Empty;
        public bool EmailVerified { get; set; }
        /// <summary>
        /// Starts false, as there is no initializer.
        /// </summary>
        public bool IsActive { get; set; }
        public DateTime? LastLoginAt { get; set; }

        public Patient Patient { get; set; } = null!;
    }
}
