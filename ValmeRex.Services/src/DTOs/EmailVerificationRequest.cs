/*
 * Carries only an optional culture name for an email verification request.
 */
namespace ValmeRex.Services.DTOs;

public class EmailVerificationRequest
{
    public string? Culture { get; set; }
}
