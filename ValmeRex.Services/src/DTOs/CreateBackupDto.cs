/*
 * Request to create a backup of a given type, optionally encrypted, with notes.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CreateBackupDto
{
    public string Type { get; set; } = string.Empty;
    public bool Encrypt { get; set; }
    public string? Notes { get; set; }
}
