using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Common columns of every tenant-scoped entity: key, tenant, audit stamps, soft delete and version.
/// </summary>
public abstract class BaseEntity
{
    public Guid Id { get; set; }
    public Guid? TenantId { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public bool IsDeleted { get; set; }

    /// <summary>
    /// Concurrency token; SaveChanges raises it on every update.
    /// </summary>
    [ConcurrencyCheck]
    public int Version { get; set; }
}
