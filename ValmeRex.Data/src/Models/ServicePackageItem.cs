/*
 * One medical service in a service package, with the quantity of it included.
 */
namespace ValmeRex.Data.Models;

public class ServicePackageItem : BaseEntity
{
    public Guid ServicePackageId { get; set; }
    public virtual ServicePackage ServicePackage { get; set; } = null!;
    public Guid MedicalServiceId { get; set; }
    public virtual MedicalService MedicalService { get; set; } = null!;
    public int Quantity { get; set; }
}
