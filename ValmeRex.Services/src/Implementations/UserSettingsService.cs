/*
 * Stores string key–value settings scoped to a user id, with a null id selecting settings that
 * have no user, working on the database context directly. Reads fetch one key or every key that
 * shares a prefix. Writes upsert one key or a batch, and each write commits with a single
 * SaveChangesAsync call. Nothing is caught here, so database exceptions reach the caller.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class UserSettingsService : IUserSettingsService
{
    private readonly ServerDbContext _context;

    public UserSettingsService(ServerDbContext context)
    {
        _context = context;
    }

    public async Task<string?> GetSettingAsync(string key, Guid? userId = null, CancellationToken cancellationToken = default)
    {
        // A null userId matches rows whose UserId is null, because EF Core compares nullable
        // values with C# semantics; a missing key returns null.
        var setting = await _context.UserSettings
            .FirstOrDefaultAsync(s => s.Key == key && s.UserId == userId, cancellationToken);
        return setting?.Value;
    }

    public async Task SetSettingAsync(string key, string value, Guid? userId = null, CancellationToken cancellationToken = default)
    {
        var setting = await _context.UserSettings
            .FirstOrDefaultAsync(s => s.Key == key && s.UserId == userId, cancellationToken);

        // Upsert: a newly added row gets no ModifiedAt here, and only an existing row being
        // changed is stamped.
        if (setting == null)
        {
            setting = new UserSetting
            {
                Key = key,
                Value = value,
                UserId = userId
            };
            _context.UserSettings.Add(setting);
        }
        else
        {
            setting.Value = value;
            setting.ModifiedAt = DateTime.UtcNow;
        }

        await _context.SaveChangesAsync(cancellationToken);
    }

    public async Task<Dictionary<string, string>> GetSettingsByPrefixAsync(string prefix, Guid? userId = null, CancellationToken cancellationToken = default)
    {
        var settings = await _context.UserSettings
            .Where(s => s.Key.StartsWith(prefix) && s.UserId == userId)
            .ToListAsync(cancellationToken);

        // Two rows with the same key and user would make ToDictionary throw on the duplicate key.
        return settings.ToDictionary(s => s.Key, s => s.Value);
    }

    public async Task SetSettingsAsync(Dictionary<string, string> settings, Guid? userId = null, CancellationToken cancellationToken = default)
    {
        var keys = settings.Keys.ToList();
        // Existing rows for all keys are fetched in one query and then matched in memory per key,
        // so a batch costs one read and one save; an empty dictionary adds nothing.
        var existingSettings = await _context.UserSettings
            .Where(s => keys.Contains(s.Key) && s.UserId == userId)
            .ToListAsync(cancellationToken);

        foreach (var kvp in settings)
        {
            var existing = existingSettings.FirstOrDefault(s => s.Key == kvp.Key);
            if (existing == null)
            {
                _context.UserSettings.Add(new UserSetting
                {
                    Key = kvp.Key,
                    Value = kvp.Value,
                    UserId = userId
                });
            }
            else
            {
                existing.Value = kvp.Value;
                existing.ModifiedAt = DateTime.UtcNow;
            }
        }

        await _context.SaveChangesAsync(cancellationToken);
    }
}
