/*
 * The result of looking up a barcode: a found flag plus the matched entity's type, id and display
 * name. EntityId is non-nullable and holds Guid.Empty when unset.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class BarcodeLookupResultDto
{
    public bool Found { get; set; }
    public string? EntityType { get; set; }
    public Guid EntityId { get; set; }
    public string DisplayName { get; set; } = string.Empty;
}
