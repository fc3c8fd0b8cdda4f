/*
 * A priced bundle of medical services with a session count and a validity in days. OriginalPrice
 * is optional, and the contents are held in Items.
 */
namespace ValmeRex.Data.Models;

public class ServicePackage : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public decimal Price { get; set; }
    public decimal? OriginalPrice { get; set; }
    public int TotalSessions { get; set; }
    public int ValidityDays { get; set; }
    public bool IsActive { get; set; } = true;
    public string? Category { get; set; }

    public virtual ICollection<ServicePackageItem> Items { get; set; } = new List<ServicePackageItem>();
}
