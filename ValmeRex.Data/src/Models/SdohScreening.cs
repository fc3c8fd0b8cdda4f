/*
 * Records one SDOH screening of a patient: the tool used, who screened, a domain and risk level, a
 * single question and response or a JSON set of responses, scores, identified needs, whether a
 * referral is needed or made, and resolution.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// SDOH screening result for a patient
/// </summary>
public class SdohScreening : BaseEntity
{
    public Guid PatientId { get; set; }
    
    public Guid? ScreenedByEmployeeId { get; set; }
    
    [MaxLength(100)]
    public string ScreeningTool { get; set; } = string.Empty;
    
    public DateTime ScreeningDate { get; set; } = DateTime.UtcNow;
    
    public SdohRiskLevel RiskLevel { get; set; }
    
    [MaxLength(500)]
    public string? Question { get; set; }
    
    [MaxLength(500)]
    public string? Response { get; set; }
    
    [MaxLength(8000)]
    public string? ResponsesJson { get; set; }
    
    public SdohDomain Domain { get; set; }
    
    /// <summary>
    /// RiskScore is an integer and TotalScore is a decimal; both are optional, and neither is
    /// derived from the responses in this class.
    /// </summary>
    public int? RiskScore { get; set; }
    
    public decimal? TotalScore { get; set; }
    
    [MaxLength(2000)]
    public string? IdentifiedNeeds { get; set; }
    
    public bool ReferralNeeded { get; set; } = false;
    
    [MaxLength(2000)]
    public string? ReferralMade { get; set; }
    
    [MaxLength(2000)]
    public string? InterventionNotes { get; set; }
    
    public bool IsResolved { get; set; } = false;
    
    [MaxLength(2000)]
    public string? Notes { get; set; }

    public virtual Patient Patient { get; set; } = null!;
    public virtual Employee? ScreenedByEmployee { get; set; }
}
