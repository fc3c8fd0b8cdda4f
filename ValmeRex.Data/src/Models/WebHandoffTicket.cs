using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Data.Models;

/// <summary>
/// A single-use ticket that hands a signed-in desktop session over to the web UI. Only the hash
/// of the ticket is stored; the columns match AuthSessionSchemaBootstrapper.
/// </summary>
[Table("WebHandoffTickets")]
[Index(nameof(TicketHash), IsUnique = true)]
[Index(nameof(UserId), nameof(TenantId))]
public sealed class WebHandoffTicket
{
    [Key]
    public Guid Id { get; set; } = Guid.NewGuid();

    public Guid UserId { get; set; }

    public Guid TenantId { get; set; }

    [MaxLength(64)]
    public string TicketHash { get; set; } = string.Empty;

    [MaxLength(2048)]
    public string ReturnPath { get; set; } = string.Empty;

    public DateTime CreatedAt { get; set; }

    public DateTime ExpiresAt { get; set; }

    /// <summary>
    /// A concurrency token, so of two redemptions racing for one ticket only the first is saved.
    /// </summary>
    [ConcurrencyCheck]
    public DateTime? RedeemedAt { get; set; }
}
