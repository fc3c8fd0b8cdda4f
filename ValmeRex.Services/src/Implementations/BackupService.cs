/*
 * Backs up and restores the current tenant's rows as one JSON file in a fixed application-data
 * folder, and keeps a BackupRecord row for each attempt. To create a backup, the service builds a
 * dependency order of entity types from the EF model, reads each type's tenant rows through a
 * reflection-built generic call, and writes them keyed by CLR type name. A restore reads that
 * file, soft-deletes the current rows in reverse order, then inserts or overwrites the saved rows
 * in forward order, all inside one transaction. Settings stored under "Backup."-prefixed keys
 * drive NextRun and ProcessScheduledBackupsAsync, which runs a backup when one is due and then
 * prunes records older than the retention window.
 */
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace ValmeRex.Services.Implementations;

public class BackupService : IBackupService
{
    /// <summary>
    /// Supplies both the BackupRecord table and CurrentTenantId, so every backup and restore runs
    /// against whichever tenant this context is set to.
    /// </summary>
    private readonly ServerDbContext _context;
    private readonly IUserSettingsService _userSettingsService;
    private readonly ILogger<BackupService> _logger;
    /// <summary>
    /// Fixed folder under the process account's ApplicationData directory; it is never read from
    /// settings.
    /// </summary>
    private readonly string _backupPath;

    /// <summary>
    /// Each key constant below starts with this prefix, so GetSettingsByPrefixAsync returns all of
    /// them in one call.
    /// </summary>
    private const string SettingsPrefix = "Backup.";
    private const string AutoBackupEnabledKey = "Backup.AutoBackupEnabled";
    private const string ScheduleKey = "Backup.Schedule";
    private const string BackupTimeKey = "Backup.BackupTime";
    private const string RetentionDaysKey = "Backup.RetentionDays";
    private const string EncryptBackupsKey = "Backup.EncryptBackups";

    /// <summary>
    /// Entity types that are excluded from per-tenant backup/restore. They are either
    /// global/auth-level (not tenant-scoped), the backup records themselves, or the
    /// subscription tables.
    /// </summary>
    private static readonly HashSet<Type> ExcludedFromBackup = new()
    {
        typeof(BackupRecord),
        typeof(Tenant),
        typeof(UserTenant),
        typeof(TenantInvitation),
        typeof(PlatformAdmin),
        typeof(SubscriptionPlan),
        typeof(TenantSubscription),
        typeof(SubscriptionInvoice),
    };

    /// <summary>
    /// Used for both writing and reading. IgnoreCycles drops references that loop back to an object
    /// already being written, and properties that are null are left out, so a restore reads them
    /// back as their defaults.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        ReferenceHandler = ReferenceHandler.IgnoreCycles,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    /// <summary>
    /// These three MethodInfo values are looked up once and closed over a runtime entity type with
    /// MakeGenericMethod. The lookup needs the Core methods to stay private instance methods,
    /// because the binding flags match only those.
    /// </summary>
    private static readonly MethodInfo GetTenantEntitiesMethod = typeof(BackupService)
        .GetMethod(nameof(GetTenantEntitiesCoreAsync), BindingFlags.NonPublic | BindingFlags.Instance)!;

    private static readonly MethodInfo DeleteTenantEntitiesMethod = typeof(BackupService)
        .GetMethod(nameof(DeleteTenantEntitiesCoreAsync), BindingFlags.NonPublic | BindingFlags.Instance)!;

    private static readonly MethodInfo InsertTenantEntitiesMethod = typeof(BackupService)
        .GetMethod(nameof(InsertTenantEntitiesCoreAsync), BindingFlags.NonPublic | BindingFlags.Instance)!;

    public BackupService(
        ServerDbContext context,
        IUserSettingsService userSettingsService,
        ILogger<BackupService> logger)
    {
        _context = context;
        _userSettingsService = userSettingsService;
        _logger = logger;

        _backupPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "ValmeRex",
            "Backups");

        // Runs on every construction; CreateDirectory does nothing if the folder already exists.
        if (!Directory.Exists(_backupPath))
        {
            Directory.CreateDirectory(_backupPath);
        }
    }

    /// <summary>
    /// Filter strings are parsed into enums. A blank or unparseable value drops that filter instead
    /// of failing, and soft-deleted records are always excluded.
    /// </summary>
    public async Task<List<BackupRecordDto>> GetBackupsAsync(string? type = null, string? status = null)
    {
        var query = _context.Set<BackupRecord>()
            .Include(b => b.CreatedByUser)
            .Where(b => !b.IsDeleted);

        if (!string.IsNullOrWhiteSpace(type) && Enum.TryParse<BackupType>(type, out var typeEnum))
        {
            query = query.Where(b => b.Type == typeEnum);
        }

        if (!string.IsNullOrWhiteSpace(status) && Enum.TryParse<BackupStatus>(status, out var statusEnum))
        {
            query = query.Where(b => b.Status == statusEnum);
        }

        // FormatFileSize is a .NET method inside the final projection, which EF Core evaluates on
        // the client after the rows are read.
        return await query
            .OrderByDescending(b => b.BackupDate)
            .Select(b => new BackupRecordDto
            {
                Id = b.Id,
                FileName = b.FileName,
                FilePath = b.FilePath,
                FileSizeBytes = b.FileSizeBytes,
                FileSizeFormatted = FormatFileSize(b.FileSizeBytes),
                Type = b.Type.ToString(),
                BackupDate = b.BackupDate,
                CreatedByUserName = b.CreatedByUser != null ? b.CreatedByUser.DisplayName : null,
                IsVerified = b.IsVerified,
                VerifiedDate = b.VerifiedDate,
                IsEncrypted = b.IsEncrypted,
                Notes = b.Notes,
                DatabaseVersion = b.DatabaseVersion,
                Status = b.Status.ToString(),
                ErrorMessage = b.ErrorMessage
            })
            .ToListAsync();
    }

    /// <summary>
    /// Does not filter on IsDeleted, so a deleted record is still returned, with Status "Deleted".
    /// Returns null when no record has this id.
    /// </summary>
    public async Task<BackupRecordDto?> GetBackupByIdAsync(Guid id)
    {
        return await _context.Set<BackupRecord>()
            .Include(b => b.CreatedByUser)
            .Where(b => b.Id == id)
            .Select(b => new BackupRecordDto
            {
                Id = b.Id,
                FileName = b.FileName,
                FilePath = b.FilePath,
                FileSizeBytes = b.FileSizeBytes,
                FileSizeFormatted = FormatFileSize(b.FileSizeBytes),
                Type = b.Type.ToString(),
                BackupDate = b.BackupDate,
                CreatedByUserName = b.CreatedByUser != null ? b.CreatedByUser.DisplayName : null,
                IsVerified = b.IsVerified,
                VerifiedDate = b.VerifiedDate,
                IsEncrypted = b.IsEncrypted,
                Notes = b.Notes,
                DatabaseVersion = b.DatabaseVersion,
                Status = b.Status.ToString(),
                ErrorMessage = b.ErrorMessage
            })
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// The record is saved as InProgress before any export work, so a row exists even if the export
    /// throws. It is then saved again as Completed or Failed.
    /// </summary>
    public async Task<BackupRecordDto> CreateBackupAsync(CreateBackupDto dto, Guid? userId = null)
    {
        // The local timestamp is followed by a GUID, so two backups started in the same second
        // still get distinct file names.
        var fileName = $"ValmeRex_Backup_{DateTime.Now:yyyyMMdd_HHmmss}_{Guid.NewGuid():N}.json";
        var filePath = Path.Combine(_backupPath, fileName);

        var backupRecord = new BackupRecord
        {
            Id = Guid.NewGuid(),
            FileName = fileName,
            FilePath = filePath,
            Type = Enum.TryParse<BackupType>(dto.Type, out var parsedType) ? parsedType : BackupType.Manual,
            BackupDate = DateTime.Now,
            CreatedByUserId = userId,
            IsEncrypted = false,
            Notes = dto.Notes,
            Status = BackupStatus.InProgress,
            DatabaseVersion = "2.0"
        };

        _context.Set<BackupRecord>().Add(backupRecord);
        await _context.SaveChangesAsync();

        try
        {
            // This check is inside the try, so a missing tenant marks the record Failed with this
            // message instead of throwing to the caller.
            var tenantId = _context.CurrentTenantId
                ?? throw new InvalidOperationException("A current tenant is required to create a backup.");

            // Uses the same ordering the restore recomputes. EntityTypes records the names in that
            // order.
            var orderedTypes = GetBackupEntityTypesInDependencyOrder();

            var payload = new BackupPayload
            {
                ExportedAtUtc = DateTime.UtcNow,
                TenantId = tenantId,
                EntityTypes = orderedTypes.Select(t => t.Name).ToList()
            };

            foreach (var type in orderedTypes)
            {
                var entities = await GetTenantEntitiesAsync(type, tenantId, CancellationToken.None);
                // The list's element type is object, so System.Text.Json writes each entity using
                // its runtime type. Each type's rows become one JSON array under its simple type
                // name.
                payload.Data[type.Name] = JsonSerializer.SerializeToElement(entities, JsonOptions);
            }

            var payloadBytes = JsonSerializer.SerializeToUtf8Bytes(payload, JsonOptions);
            await File.WriteAllBytesAsync(filePath, payloadBytes);

            // The size is measured from the file actually written, not from the byte array.
            var fileInfo = new FileInfo(filePath);
            backupRecord.FileSizeBytes = fileInfo.Length;
            backupRecord.Status = BackupStatus.Completed;

            // The Encrypt flag only adds a note. IsEncrypted stays false and the bytes on disk are
            // the same JSON.
            if (dto.Encrypt)
            {
                backupRecord.Notes = string.IsNullOrWhiteSpace(backupRecord.Notes)
                    ? "Requested encryption is not yet implemented; file was written unencrypted."
                    : $"{backupRecord.Notes} (Requested encryption is not yet implemented; file was written unencrypted.)";
            }
        }
        catch (Exception ex)
        {
            // Any failure, including a missing tenant, is logged and stored on the record rather
            // than rethrown.
            _logger.LogError(ex, "Failed to create backup {FileName}", fileName);
            backupRecord.Status = BackupStatus.Failed;
            backupRecord.ErrorMessage = ex.Message;
        }

        // This second save persists the final Completed or Failed state for both paths.
        backupRecord.ModifiedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();

        // Re-reads the record so the DTO carries the creator's display name and formatted size.
        // The record was just saved, so it is expected to exist.
        return (await GetBackupByIdAsync(backupRecord.Id))!;
    }

    /// <summary>
    /// Soft-deletes the record. The file deletion is best effort, so a locked or missing file does
    /// not stop the record from being marked Deleted.
    /// </summary>
    public async Task<bool> DeleteBackupAsync(Guid id)
    {
        var backup = await _context.Set<BackupRecord>().FindAsync(id);
        if (backup == null) return false;

        if (File.Exists(backup.FilePath))
        {
            try { File.Delete(backup.FilePath); }
            catch { /* Best effort — still remove the DB record */ }
        }

        backup.IsDeleted = true;
        backup.Status = BackupStatus.Deleted;
        backup.ModifiedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Every failure returns false rather than throwing. All checks run before any data is touched,
    /// so a rejected request leaves the tenant's rows unchanged.
    /// </summary>
    public async Task<bool> RestoreBackupAsync(RestoreBackupDto dto)
    {
        if (!dto.ConfirmRestore) return false;

        var backup = await _context.Set<BackupRecord>().FindAsync(dto.BackupId);
        // Only Completed backups can be restored; InProgress, Failed and Deleted records are
        // refused.
        if (backup == null || backup.Status != BackupStatus.Completed) return false;

        if (!File.Exists(backup.FilePath))
        {
            return false;
        }

        if (_context.CurrentTenantId == null)
        {
            _logger.LogError("Cannot restore backup {BackupId}: no current tenant is set.", dto.BackupId);
            return false;
        }

        BackupPayload? payload;
        try
        {
            var bytes = await File.ReadAllBytesAsync(backup.FilePath);
            // Deserialize returns null for a JSON null literal; that case falls into the check
            // below.
            payload = JsonSerializer.Deserialize<BackupPayload>(bytes, JsonOptions);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to read/parse backup file {FilePath} for restore (backup {BackupId})", backup.FilePath, dto.BackupId);
            return false;
        }

        // An empty or missing Data map is rejected here, before the delete loop, so the current
        // rows are never cleared for a backup that has nothing to put back.
        if (payload?.Data == null || payload.Data.Count == 0)
        {
            _logger.LogError("Backup {BackupId} did not contain a valid data payload to restore.", dto.BackupId);
            return false;
        }

        // The rows are stamped with the current tenant; payload.TenantId is not consulted, so the
        // target is whichever tenant the context holds now.
        var tenantId = _context.CurrentTenantId.Value;
        // The order is recomputed from the current model, not read from payload.EntityTypes. Model
        // types are all cleared, but only those with a matching key in the file are refilled.
        var orderedTypes = GetBackupEntityTypesInDependencyOrder();

        // Each per-type helper calls SaveChangesAsync separately. This transaction makes all those
        // saves succeed or fail together.
        await using var transaction = await _context.Database.BeginTransactionAsync();
        try
        {
            // Delete children before parents to respect FK constraints.
            for (var i = orderedTypes.Count - 1; i >= 0; i--)
            {
                // Reverse of the parent-first order. The delete is soft: rows are marked
                // IsDeleted, not removed.
                await DeleteTenantEntitiesAsync(orderedTypes[i], tenantId, CancellationToken.None);
            }

            // Insert parents before children.
            foreach (var type in orderedTypes)
            {
                // Keys are simple type names, matching how CreateBackupAsync wrote them. A type
                // absent from the file stays soft-deleted.
                if (!payload.Data.TryGetValue(type.Name, out var element))
                    continue;

                await InsertTenantEntitiesAsync(type, element, tenantId, CancellationToken.None);
            }

            await transaction.CommitAsync();
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Restore failed for backup {BackupId}; rolling back all changes.", dto.BackupId);
            // Rollback has its own try, so a rollback error is logged and the method still returns
            // false instead of throwing.
            try { await transaction.RollbackAsync(); }
            catch (Exception rollbackEx)
            {
                _logger.LogError(rollbackEx, "Rollback itself failed after a restore error for backup {BackupId}.", dto.BackupId);
            }
            return false;
        }
    }

    /// <summary>
    /// Verification only checks that the file exists; its contents are not read. VerifiedDate is
    /// local time, while ModifiedAt is UTC.
    /// </summary>
    public async Task<bool> VerifyBackupAsync(Guid id)
    {
        var backup = await _context.Set<BackupRecord>().FindAsync(id);
        if (backup == null) return false;

        backup.IsVerified = File.Exists(backup.FilePath);
        backup.VerifiedDate = DateTime.Now;
        backup.ModifiedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();

        return backup.IsVerified;
    }

    /// <summary>
    /// A missing record and a missing file both yield an empty array, so the caller cannot tell the
    /// two cases apart.
    /// </summary>
    public async Task<byte[]> DownloadBackupAsync(Guid id)
    {
        var backup = await _context.Set<BackupRecord>().FindAsync(id);
        if (backup == null || !File.Exists(backup.FilePath))
            return Array.Empty<byte>();

        return await File.ReadAllBytesAsync(backup.FilePath);
    }

    /// <summary>
    /// Defaults apply when a key is missing or unparseable: enabled, "Daily", "02:00", 30 days, not
    /// encrypted. Schedule and BackupTime also fall back when blank.
    /// </summary>
    public async Task<BackupSettingsDto> GetSettingsAsync()
    {
        var settings = await _userSettingsService.GetSettingsByPrefixAsync(SettingsPrefix);

        return new BackupSettingsDto
        {
            AutoBackupEnabled = ParseBool(settings.GetValueOrDefault(AutoBackupEnabledKey), true),
            Schedule = string.IsNullOrWhiteSpace(settings.GetValueOrDefault(ScheduleKey)) ? "Daily" : settings[ScheduleKey],
            BackupTime = string.IsNullOrWhiteSpace(settings.GetValueOrDefault(BackupTimeKey)) ? "02:00" : settings[BackupTimeKey],
            RetentionDays = ParseInt(settings.GetValueOrDefault(RetentionDaysKey), 30),
            BackupPath = _backupPath,
            EncryptBackups = ParseBool(settings.GetValueOrDefault(EncryptBackupsKey), false)
        };
    }

    /// <summary>
    /// Values are stored as strings. Booleans become "True"/"False", which bool.TryParse reads
    /// back. Schedule and BackupTime are stored unvalidated, and a bad time is later treated as
    /// 02:00 by NextRun.
    /// </summary>
    public async Task<BackupSettingsDto> UpdateSettingsAsync(BackupSettingsDto dto)
    {
        var settings = new Dictionary<string, string>
        {
            [AutoBackupEnabledKey] = dto.AutoBackupEnabled.ToString(),
            [ScheduleKey] = dto.Schedule,
            [BackupTimeKey] = dto.BackupTime,
            [RetentionDaysKey] = dto.RetentionDays.ToString(),
            [EncryptBackupsKey] = dto.EncryptBackups.ToString()
        };

        await _userSettingsService.SetSettingsAsync(settings);
        dto.BackupPath = _backupPath; // Path is always fixed, cannot be changed by user.
        return dto;
    }

    /// <summary>
    /// Loads every non-deleted record into memory and counts there. TotalBackups also includes
    /// InProgress records, which are neither successful nor failed.
    /// </summary>
    public async Task<BackupStatisticsDto> GetStatisticsAsync()
    {
        var backups = await _context.Set<BackupRecord>()
            .Where(b => !b.IsDeleted)
            .ToListAsync();

        var lastSuccessful = backups
            .Where(b => b.Status == BackupStatus.Completed)
            .OrderByDescending(b => b.BackupDate)
            .FirstOrDefault();

        // Only Completed backups count toward storage; failed attempts report a size of 0 anyway.
        var totalStorage = backups.Where(b => b.Status == BackupStatus.Completed).Sum(b => b.FileSizeBytes);

        return new BackupStatisticsDto
        {
            TotalBackups = backups.Count,
            SuccessfulBackups = backups.Count(b => b.Status == BackupStatus.Completed),
            FailedBackups = backups.Count(b => b.Status == BackupStatus.Failed),
            LastBackupDate = lastSuccessful?.BackupDate,
            NextScheduledBackup = await NextScheduledBackupAsync(),
            TotalStorageUsed = totalStorage,
            TotalStorageFormatted = FormatFileSize(totalStorage)
        };
    }

    /// <summary>
    /// Returns null when automatic backups are off; otherwise it uses the same calculation
    /// ProcessScheduledBackupsAsync uses to decide whether a backup is due.
    /// </summary>
    private async Task<DateTime?> NextScheduledBackupAsync()
    {
        var settings = await GetSettingsAsync();
        if (!settings.AutoBackupEnabled) return null;

        var lastScheduled = await LastScheduledBackupAsync();
        return NextRun(settings, lastScheduled?.BackupDate, DateTime.Now);
    }

    /// <summary>
    /// Only completed Scheduled backups count, so manual backups and failed attempts do not move
    /// the schedule.
    /// </summary>
    private Task<BackupRecord?> LastScheduledBackupAsync() =>
        _context.Set<BackupRecord>()
            .Where(b => !b.IsDeleted && b.Type == BackupType.Scheduled && b.Status == BackupStatus.Completed)
            .OrderByDescending(b => b.BackupDate)
            .FirstOrDefaultAsync();

    /// <summary>
    /// Example: the last backup ran at 14:30 on day D with time "02:00". Daily gives D+1 at 02:00,
    /// and Weekly gives D+7 at 02:00. With no prior backup at 01:00 the result is today at 02:00,
    /// and at 03:00 it is now, meaning the backup is due immediately.
    /// </summary>
    public static DateTime NextRun(BackupSettingsDto settings, DateTime? lastBackup, DateTime now)
    {
        // An unparseable time falls back to 02:00.
        var backupTime = TimeSpan.TryParse(settings.BackupTime, out var parsedTime)
            ? parsedTime
            : TimeSpan.FromHours(2);

        // Any schedule other than "Weekly", compared case-insensitively, is treated as daily.
        var intervalDays = string.Equals(settings.Schedule, "Weekly", StringComparison.OrdinalIgnoreCase) ? 7 : 1;

        if (lastBackup.HasValue)
            return lastBackup.Value.Date.AddDays(intervalDays) + backupTime;

        var todayRun = now.Date + backupTime;
        return todayRun <= now ? now : todayRun;
    }

    /// <summary>
    /// One pass does two things: it creates a scheduled backup if one is due, then soft-deletes
    /// records older than the retention window.
    /// </summary>
    public async Task ProcessScheduledBackupsAsync()
    {
        var settings = await GetSettingsAsync();
        if (!settings.AutoBackupEnabled) return;

        var lastScheduled = await LastScheduledBackupAsync();
        if (NextRun(settings, lastScheduled?.BackupDate, DateTime.Now) <= DateTime.Now)
        {
            // No user id is passed. A failed attempt is not Completed, so it leaves the backup
            // still due on the next pass.
            await CreateBackupAsync(new CreateBackupDto
            {
                Type = "Scheduled",
                Encrypt = settings.EncryptBackups,
                Notes = "Automatic scheduled backup"
            });
        }

        // Example: with RetentionDays 30, records dated more than 30 days before now are
        // candidates.
        var cutoffDate = DateTime.Now.AddDays(-settings.RetentionDays);
        // The newest completed backup is spared, so at least one completed backup survives
        // pruning. With none, this is Guid.Empty, which matches no record.
        var newest = await _context.Set<BackupRecord>()
            .Where(b => !b.IsDeleted && b.Status == BackupStatus.Completed)
            .OrderByDescending(b => b.BackupDate)
            .Select(b => b.Id)
            .FirstOrDefaultAsync();

        // Candidates include every status, so old Failed records are pruned too.
        var toDelete = await _context.Set<BackupRecord>()
            .Where(b => b.BackupDate < cutoffDate && !b.IsDeleted && b.Id != newest)
            .ToListAsync();

        foreach (var old in toDelete)
        {
            // Each record goes through DeleteBackupAsync, which removes its file and saves once
            // per record.
            await DeleteBackupAsync(old.Id);
        }
    }

    /// <summary>
    /// Divides by 1024 until the value is below 1024 or TB is reached. Example: 1536 gives "1.5 KB"
    /// and 1023 gives "1023 B"; negative values stay in bytes.
    /// </summary>
    private static string FormatFileSize(long bytes)
    {
        string[] suffixes = { "B", "KB", "MB", "GB", "TB" };
        double value = bytes;
        int order = 0;

        while (value >= 1024 && order < suffixes.Length - 1)
        {
            order++;
            value /= 1024;
        }

        return $"{value:0.##} {suffixes[order]}";
    }

    /// <summary>
    /// A null or unparseable string yields the given default.
    /// </summary>
    private static bool ParseBool(string? value, bool defaultValue) =>
        bool.TryParse(value, out var parsed) ? parsed : defaultValue;

    private static int ParseInt(string? value, int defaultValue) =>
        int.TryParse(value, out var parsed) ? parsed : defaultValue;

    // -----------------------------------------------------------------
    // JSON backup/restore helpers
    // -----------------------------------------------------------------

    /// <summary>
    /// Returns every EF entity type that should be included in a tenant backup, ordered so that
    /// principal types appear before dependent ones (so restore inserts parents before children),
    /// with type names used as deterministic tie-breakers.
    /// </summary>
    private List<Type> GetBackupEntityTypesInDependencyOrder()
    {
        // Keeps keyed, non-abstract types derived from BaseEntity that are not excluded. The
        // grouping keeps one model entry per CLR type, so no type is exported twice.
        var entityTypes = _context.Model.GetEntityTypes()
            .Where(t => t.FindPrimaryKey() != null)
            .Where(t => !t.ClrType.IsAbstract)
            .Where(t => typeof(BaseEntity).IsAssignableFrom(t.ClrType))
            .Where(t => !ExcludedFromBackup.Contains(t.ClrType))
            .GroupBy(t => t.ClrType)
            .Select(g => g.First())
            .ToList();

        var includedTypes = entityTypes.Select(t => t.ClrType).ToHashSet();

        // Dependencies that aren't themselves backed up (e.g. dependencies on an excluded
        // entity) are ignored so the rest still sort fine.
        var dependsOn = entityTypes.ToDictionary(
            t => t.ClrType,
            t => t.GetForeignKeys()
                .Select(fk => fk.PrincipalEntityType.ClrType)
                .Where(principalType => principalType != t.ClrType && includedTypes.Contains(principalType))
                .Distinct()
                .ToList());

        var ordered = new List<Type>();
        // 1 marks a type still being visited and 2 marks one already appended.
        var state = new Dictionary<Type, int>(); // 0/unvisited, 1 in-progress, 2 done.

        // Depth-first post-order: a type is appended only after all its principals. Example: if B
        // has a foreign key to A, Visit(B) first visits and appends A, then appends B.
        void Visit(Type type)
        {
            // Returning on an in-progress type breaks circular foreign keys; within a cycle, the
            // visit order decides which type comes first.
            if (state.TryGetValue(type, out var currentState) && (currentState == 2 || currentState == 1))
            {
                // Already done, or a back-edge (circular FK). Break the cycle.
                return;
            }

            state[type] = 1;
            foreach (var dependency in dependsOn[type])
            {
                Visit(dependency);
            }
            state[type] = 2;
            ordered.Add(type);
        }

        // Ordinal name order makes the result the same on every run for the same model.
        foreach (var type in dependsOn.Keys.OrderBy(t => t.Name, StringComparer.Ordinal))
        {
            Visit(type);
        }

        return ordered;
    }

    /// <summary>
    /// Closes the generic Core method over the runtime type and awaits the Task it returns.
    /// </summary>
    private async Task<List<object>> GetTenantEntitiesAsync(Type entityType, Guid tenantId, CancellationToken cancellationToken)
    {
        return await ((Task<List<object>>)GetTenantEntitiesMethod.MakeGenericMethod(entityType).Invoke(this, [tenantId, cancellationToken])!)
            .ConfigureAwait(false);
    }

    private async Task<List<object>> GetTenantEntitiesCoreAsync<TEntity>(Guid tenantId, CancellationToken cancellationToken)
        where TEntity : BaseEntity
    {
        // AsNoTracking keeps the exported rows out of the change tracker, so the later
        // SaveChangesAsync in CreateBackupAsync does not see them.
        var entities = await _context.Set<TEntity>()
            .AsNoTracking()
            .Where(e => e.TenantId == tenantId)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        return entities.Cast<object>().ToList();
    }

    private async Task DeleteTenantEntitiesAsync(Type entityType, Guid tenantId, CancellationToken cancellationToken)
    {
        await ((Task)DeleteTenantEntitiesMethod.MakeGenericMethod(entityType).Invoke(this, [tenantId, cancellationToken])!)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Soft-deletes the tenant's live rows of one type. When there are none, it returns before
    /// saving.
    /// </summary>
    private async Task DeleteTenantEntitiesCoreAsync<TEntity>(Guid tenantId, CancellationToken cancellationToken)
        where TEntity : BaseEntity
    {
        var entities = await _context.Set<TEntity>()
            .Where(e => e.TenantId == tenantId && !e.IsDeleted)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        if (entities.Count == 0)
            return;

        var now = DateTime.UtcNow;
        foreach (var entity in entities)
        {
            entity.IsDeleted = true;
            entity.ModifiedAt = now;
        }

        // One save per type, inside the restore's transaction.
        await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    private async Task InsertTenantEntitiesAsync(Type entityType, JsonElement element, Guid tenantId, CancellationToken cancellationToken)
    {
        await ((Task)InsertTenantEntitiesMethod.MakeGenericMethod(entityType).Invoke(this, [element, tenantId, cancellationToken])!)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Upserts by Id: rows that already exist for this tenant are overwritten in place, and the
    /// rest are added.
    /// </summary>
    private async Task InsertTenantEntitiesCoreAsync<TEntity>(JsonElement element, Guid tenantId, CancellationToken cancellationToken)
        where TEntity : BaseEntity
    {
        var entities = JsonSerializer.Deserialize<List<TEntity>>(element, JsonOptions);
        if (entities == null || entities.Count == 0)
            return;

        var ids = entities.Select(e => e.Id).ToList();
        // IgnoreQueryFilters bypasses any global filters, so rows soft-deleted by the delete step
        // are still found and overwritten rather than added again with the same key.
        var existing = await _context.Set<TEntity>()
            .IgnoreQueryFilters()
            .Where(e => e.TenantId == tenantId && ids.Contains(e.Id))
            .ToDictionaryAsync(e => e.Id, cancellationToken)
            .ConfigureAwait(false);

        foreach (var entity in entities)
        {
            // Always stamp the tenant under which the backup is being restored.
            entity.TenantId = tenantId;

            if (existing.TryGetValue(entity.Id, out var existingEntity))
            {
                // SetValues copies every scalar value, including IsDeleted, so a row that was live
                // at backup time becomes live again.
                _context.Entry(existingEntity).CurrentValues.SetValues(entity);
            }
            else
            {
                _context.Set<TEntity>().Add(entity);
            }
        }

        await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The on-disk backup format: the source tenant, when it was produced, and a JSON element
    /// per entity type keyed by the entity's CLR type name.
    /// </summary>
    private sealed class BackupPayload
    {
        /// <summary>
        /// Written into every file but not checked when restoring.
        /// </summary>
        public string FormatVersion { get; set; } = "2.0";
        public DateTime ExportedAtUtc { get; set; }
        public Guid? TenantId { get; set; }
        /// <summary>
        /// Type names in the dependency order used at export; restore does not read this list.
        /// </summary>
        public List<string> EntityTypes { get; set; } = new();
        /// <summary>
        /// Each value is a JSON array of one entity type's rows, keyed by the type's simple name.
        /// </summary>
        public Dictionary<string, JsonElement> Data { get; set; } = new();
    }
}
