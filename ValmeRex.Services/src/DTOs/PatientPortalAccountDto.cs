/*
 * Holds a patient's portal login: an optional email, whether it is verified, whether the account
 * is active, and the last login time.
 */
namespace ValmeRex.Services.DTOs;

public class PatientPortalAccountDto
{
    public string? Email { get; set; }
    public bool EmailVerified { get; set; }
    public Guid Id { get; set; }
    public bool IsActive { get; set; }
    public DateTime? LastLoginAt { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
}
