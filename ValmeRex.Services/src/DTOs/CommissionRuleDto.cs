/*
 * Links an employee and a medical service to a commission percent; the Id is nullable.
 */
namespace ValmeRex.Services.DTOs;

public class CommissionRuleDto
{
    public Guid? Id { get; set; }
    public Guid EmployeeId { get; set; }
    public string? EmployeeName { get; set; }
    public Guid MedicalServiceId { get; set; }
    public string? ServiceName { get; set; }
    public decimal Percent { get; set; }
}
