/*
 * Sends a patient to a social-services organization for one need category that arises from a
 * specific SDOH screening, optionally tied to a social determinant definition, and tracks status,
 * resolution and completion dates and the outcome.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Referral to social services organization based on SDOH needs
/// </summary>
public class SdohReferral : BaseEntity
{
    public Guid PatientId { get; set; }
    
    public Guid SdohScreeningId { get; set; }
    
    /// <summary>
    /// This key is nullable, and no navigation is declared for it, unlike the patient and screening
    /// keys.
    /// </summary>
    public Guid? SocialDeterminantId { get; set; }
    
    [MaxLength(100)]
    public string NeedCategory { get; set; } = string.Empty;
    
    [MaxLength(300)]
    public string? ReferredToOrganization { get; set; }
    
    [MaxLength(100)]
    public string? ReferredToContact { get; set; }
    
    public DateTime ReferralDate { get; set; } = DateTime.UtcNow;
    
    public SdohReferralStatus Status { get; set; }
    
    public DateTime? ResolvedDate { get; set; }
    
    public DateTime? CompletedDate { get; set; }
    
    [MaxLength(2000)]
    public string? Outcome { get; set; }
    
    [MaxLength(1000)]
    public string? Notes { get; set; }

    public virtual Patient Patient { get; set; } = null!;
    public virtual SdohScreening SdohScreening { get; set; } = null!;
}
