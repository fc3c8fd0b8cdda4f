/*
 * Bookable room, device or area that Booking rows point to through their ResourceId, optionally
 * tied to one branch.
 */
namespace ValmeRex.Data.Models;

public class BookingResource : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public ResourceType Type { get; set; }
    /// <summary>
    /// Extra properties kept as unparsed JSON text.
    /// </summary>
    public string? PropertiesJson { get; set; }
    public Guid? BranchId { get; set; }
    public bool IsActive { get; set; } = true;

    public virtual ICollection<Booking> Bookings { get; set; } = new List<Booking>();
}
