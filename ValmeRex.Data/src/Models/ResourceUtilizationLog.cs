/*
 * Logs use of one room, equipment item or staff resource over a period, with booked and available
 * slot counts, an optional stored utilization percentage, and who used it.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Resource utilization tracking
/// </summary>
public class ResourceUtilizationLog : BaseEntity
{
    /// <summary>
    /// Type of resource (Room, Equipment, Staff)
    /// </summary>
    [Required]
    [MaxLength(50)]
    public string ResourceType { get; set; } = "Room";
    
    public Guid? RoomId { get; set; }
    
    public Guid? EquipmentId { get; set; }
    
    [MaxLength(200)]
    public string? ResourceName { get; set; }
    
    public DateTime PeriodStart { get; set; }
    public DateTime? PeriodEnd { get; set; }
    
    /// <summary>
    /// For example, 6 booked of 8 available gives a UtilizationPercent of 75; that value is stored,
    /// not computed here, and may be left null, for instance when AvailableSlots is 0.
    /// </summary>
    public int BookedSlots { get; set; }
    public int AvailableSlots { get; set; }
    
    /// <summary>
    /// Utilization percentage (BookedSlots / AvailableSlots * 100)
    /// </summary>
    public decimal? UtilizationPercent { get; set; }
    
    public Guid? EncounterId { get; set; }
    
    [MaxLength(200)]
    public string? UsedByEmployeeName { get; set; }
    
    [MaxLength(500)]
    public string? Notes { get; set; }

    public virtual Room? Room { get; set; }
}
