using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

/// <summary>
/// A phone number and the patients matched to it; Matches starts as an empty list.
/// </summary>
public class CallerIdentificationDto
{
    public string PhoneNumber { get; set; } = string.Empty;
    public List<CallerMatchDto> Matches { get; set; } = new();
}
