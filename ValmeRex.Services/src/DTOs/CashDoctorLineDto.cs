/*
 * One doctor's collected amount; EmployeeId and Name may be null.
 */
namespace ValmeRex.Services.DTOs;

public class CashDoctorLineDto
{
    public Guid? EmployeeId { get; set; }
    public string? Name { get; set; }
    public decimal Collected { get; set; }
}
