/*
 * Builds a day's cash view from per-method, per-doctor and payment lines, plus the day's closing
 * state.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CashDayDto
{
    public DateTime Date { get; set; }
    public bool IsClosed { get; set; }
    public string? ClosedByName { get; set; }
    public DateTime? ClosedAt { get; set; }
    public DateTime? ReopenedAt { get; set; }
    public string? Notes { get; set; }
    public List<CashMethodLineDto> Methods { get; set; } = new();
    public List<CashDoctorLineDto> Doctors { get; set; } = new();
    public List<PaymentDto> Payments { get; set; } = new();
    public decimal TotalExpected => Methods.Sum(m => m.Expected);
    /// <summary>
    /// Null while the day is open; once it is closed, methods with no count add zero.
    /// </summary>
    public decimal? TotalCounted => IsClosed ? Methods.Sum(m => m.Counted ?? 0) : null;
}
