/*
 * A named clinic room with an optional short code, a type, a capacity that defaults to one, a
 * location, a description, a JSON equipment list and an active flag.
 */
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Clinic room entity
/// </summary>
public class Room : NamedEntity
{
    [MaxLength(20)]
    public string? Code { get; set; }
    
    public RoomType Type { get; set; }
    
    public int Capacity { get; set; } = 1;
    
    [MaxLength(200)]
    public string? Location { get; set; } // Floor/Wing
    
    [MaxLength(500)]
    public string? Description { get; set; }
    
    [MaxLength(2000)]
    public string? Equipment { get; set; } // JSON list of equipment
    
    public bool IsActive { get; set; } = true;
}
