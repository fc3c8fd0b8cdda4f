/*
 * Records one use of an order set for a patient: who ran it, when, and how many orders it
 * produced.
 */
namespace ValmeRex.Services.DTOs;

public class OrderSetExecutionDto
{
    public Guid ExecutedByEmployeeId { get; set; }
    public DateTime ExecutedDate { get; set; }
    public Guid Id { get; set; }
    public string? Notes { get; set; }
    public Guid OrderSetId { get; set; }
    public string? OrderSetName { get; set; }
    public int OrdersGenerated { get; set; }
    public Guid PatientId { get; set; }
}
