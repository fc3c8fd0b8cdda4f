/*
 * Stores one commission Percent for an employee on a given medical service, matched by EmployeeId
 * and MedicalServiceId.
 */
namespace ValmeRex.Data.Models;

public class CommissionRule : BaseEntity
{
    public Guid EmployeeId { get; set; }
    public Guid MedicalServiceId { get; set; }
    public decimal Percent { get; set; }
}
