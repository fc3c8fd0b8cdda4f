/*
 * Input for one Sdoh screening entry of a patient. It carries an SdohDomain and an SdohRiskLevel,
 * the question and response, any intervention or referral notes, and whether the entry is
 * resolved.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class SdohScreeningCreateUpdateDto
{
    public Guid? Id { get; set; }
    public Guid PatientId { get; set; }
    public DateTime ScreeningDate { get; set; }
    public SdohDomain Domain { get; set; }
    public SdohRiskLevel RiskLevel { get; set; }
    public string? Question { get; set; }
    public string? Response { get; set; }
    public string? InterventionNotes { get; set; }
    public string? ReferralMade { get; set; }
    public bool IsResolved { get; set; }
}
