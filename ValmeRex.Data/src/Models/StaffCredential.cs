using System;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Staff credential and certification tracking
/// </summary>
public class StaffCredential : BaseEntity
{
    public Guid EmployeeId { get; set; }
    
    /// <summary>
    /// Type of credential (e.g., Medical License, BLS, ACLS, Board Certification)
    /// </summary>
    [Required]
    [MaxLength(100)]
    public string CredentialType { get; set; } = string.Empty;
    
    [MaxLength(50)]
    public string? CredentialNumber { get; set; }
    
    [MaxLength(100)]
    public string? IssuingAuthority { get; set; }
    
    /// <summary>
    /// Not nullable, so an unset value is DateTime.MinValue.
    /// </summary>
    public DateTime IssueDate { get; set; }
    
    /// <summary>
    /// Null when no expiry is recorded; Status is stored, not derived from this date here.
    /// </summary>
    public DateTime? ExpiryDate { get; set; }
    
    public CredentialStatus Status { get; set; }
    
    [MaxLength(500)]
    public string? DocumentPath { get; set; }
    
    [MaxLength(1000)]
    public string? Notes { get; set; }

    /// <summary>
    /// CME credits for continuing education
    /// </summary>
    public int? CmeCredits { get; set; }

    public virtual Employee Employee { get; set; } = null!;
}
