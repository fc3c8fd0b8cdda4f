/*
 * Recall campaigns in read and input shapes. Only the read shape has the computed TypeName,
 * LastRunDate and RecallCount, which callers do not send.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class RecallCampaignDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public RecallType Type { get; set; }
    /// <summary>
    /// Computed from Type on each read.
    /// </summary>
    public string TypeName => Type.ToString();
    public string? Description { get; set; }
    public string? MessageTemplate { get; set; }
    public int RecallIntervalDays { get; set; }
    public bool IsActive { get; set; }
    public DateTime? LastRunDate { get; set; }
    public int RecallCount { get; set; }
}

public class RecallCampaignCreateUpdateDto
{
    public Guid? Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public RecallType Type { get; set; }
    public string? Description { get; set; }
    public string? MessageTemplate { get; set; }
    public int RecallIntervalDays { get; set; }
    /// <summary>
    /// New input defaults to active, while RecallCampaignDto.IsActive starts false like any unset
    /// bool.
    /// </summary>
    public bool IsActive { get; set; } = true;
}
