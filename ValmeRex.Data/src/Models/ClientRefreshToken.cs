namespace ValmeRex.Data.Models;

/// <summary>
/// One refresh token of a desktop client session. Its table (AuthSessionSchemaBootstrapper) has no
/// ModifiedAt, IsDeleted or Version columns, so it stands outside BaseEntity.
/// </summary>
public class ClientRefreshToken
{
    public Guid Id { get; set; }
    public Guid FamilyId { get; set; }
    public Guid UserId { get; set; }
    public Guid TenantId { get; set; }
    public string TokenHash { get; set; } = string.Empty;
    public string? DeviceId { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime ExpiresAt { get; set; }
    public DateTime LastValidatedAt { get; set; }
    public DateTime? ConsumedAt { get; set; }
    public DateTime? RevokedAt { get; set; }
    public Guid? PreviousTokenId { get; set; }
    public Guid? ReplacedByTokenId { get; set; }
    public string? RevocationReason { get; set; }
}
