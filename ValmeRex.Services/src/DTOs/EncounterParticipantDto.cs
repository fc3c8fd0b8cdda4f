/*
 * One employee's role in an encounter, with an optional period during which they took part.
 */
namespace ValmeRex.Services.DTOs;

public class EncounterParticipantDto
{
    public Guid Id { get; set; }
    public Guid EncounterId { get; set; }
    public Guid EmployeeId { get; set; }
    public string? EmployeeName { get; set; }
    public string Role { get; set; } = string.Empty;
    public DateTime? PeriodStart { get; set; }
    public DateTime? PeriodEnd { get; set; }
}
