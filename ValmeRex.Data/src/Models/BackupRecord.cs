namespace ValmeRex.Data.Models
{
    /// <summary>
    /// Tracks metadata about a database backup for audit trail purposes.
    /// Stored in the database after a backup or restore completes.
    /// </summary>
    public class BackupRecord : BaseEntity
    {
        /// <summary>Original filename, e.g. "valmerex_backup_20260514_120000.dat"</summary>
        public string FileName { get; set; } = string.Empty;

        /// <summary>Absolute path to where the backup file is stored on disk or network.</summary>
        public string FilePath { get; set; } = string.Empty;

        /// <summary>Size of the backup file in bytes.</summary>
        public long FileSizeBytes { get; set; }

        /// <summary>Whether this was a Full or Incremental backup.</summary>
        public BackupType Type { get; set; }

        /// <summary>When the backup was created.</summary>
        public DateTime BackupDate { get; set; }

        /// <summary>The user ID who initiated the backup (null for automated/scheduled backups).</summary>
        public Guid? CreatedByUserId { get; set; }
        /// <summary>
        /// Null whenever CreatedByUserId is null. Being virtual lets EF Core lazy-loading proxies
        /// fill it on first access when proxies are enabled; otherwise it stays null unless it is
        /// explicitly included in the query.
        /// </summary>
        public virtual AppUser? CreatedByUser { get; set; }

        /// <summary>True if the backup file passed SHA-256 integrity verification.</summary>
        public bool IsVerified { get; set; }

        /// <summary>When integrity verification was last run.</summary>
        public DateTime? VerifiedDate { get; set; }

        /// <summary>True if the backup is AES-encrypted.</summary>
        public bool IsEncrypted { get; set; }

        /// <summary>Optional note by the user, e.g. "Pre-migration backup" or "Scheduled daily".</summary>
        public string? Notes { get; set; }

        /// <summary>The PostgreSQL server version at the time of backup (for cross-version restore checks).</summary>
        public string? DatabaseVersion { get; set; }

        /// <summary>Current status of the backup operation.</summary>
        public BackupStatus Status { get; set; }

        /// <summary>Error message if the backup failed.</summary>
        public string? ErrorMessage { get; set; }
    }
}
