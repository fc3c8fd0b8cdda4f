namespace ValmeRex.Services.DTOs;

/// <summary>
/// A restore runs only when ConfirmRestore is set.
/// </summary>
public class RestoreBackupDto
{
    public Guid BackupId { get; set; }
    public bool ConfirmRestore { get; set; }
}
