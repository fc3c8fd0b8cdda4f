/*
 * Backup settings and aggregate backup statistics as plain data.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class BackupSettingsDto
{
    public bool AutoBackupEnabled { get; set; }
    public string Schedule { get; set; } = string.Empty;
    /// <summary>
    /// Schedule and BackupTime are free text that nothing here parses or validates.
    /// </summary>
    public string BackupTime { get; set; } = string.Empty;
    public int RetentionDays { get; set; }
    public string BackupPath { get; set; } = string.Empty;
    public bool EncryptBackups { get; set; }
}

public class BackupStatisticsDto
{
    public int TotalBackups { get; set; }
    public int SuccessfulBackups { get; set; }
    public int FailedBackups { get; set; }
    public DateTime? LastBackupDate { get; set; }
    public DateTime? NextScheduledBackup { get; set; }
    /// <summary>
    /// TotalStorageUsed is a long, and TotalStorageFormatted is a separate string not derived from
    /// it here, so both must be filled together.
    /// </summary>
    public long TotalStorageUsed { get; set; }
    public string TotalStorageFormatted { get; set; } = string.Empty;
}
