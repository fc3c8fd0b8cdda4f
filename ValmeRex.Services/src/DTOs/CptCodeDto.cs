/*
 * One CptCode entry with a description, a category and an optional standard fee.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CptCodeDto
{
    public string Code { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Category { get; set; }
    public decimal? StandardFee { get; set; }
    /// <summary>
    /// Defaults to true, so a new code is active unless set otherwise.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public Guid Id { get; set; }
}
