/*
 * Input for one shift's handover: a DateOnly date, the outgoing and incoming staff names as free
 * text, and general notes.
 */
namespace ValmeRex.Services.DTOs;

public class ShiftHandoverCreateUpdateDto
{
    public Guid? Id { get; set; }
    public DateOnly ShiftDate { get; set; }
    public string? OutgoingStaffName { get; set; }
    public string? IncomingStaffName { get; set; }
    public string? GeneralNotes { get; set; }
}
