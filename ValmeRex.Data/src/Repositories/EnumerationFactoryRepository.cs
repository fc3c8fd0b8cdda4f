/*
 * Keeps named counters in EnumerationFactory rows and hands out, previews or overwrites their
 * values through the DbContext. GetNextValueAsync and SetCurrentValueAsync load or create the row
 * for a key, change it and save. If the save throws a DbUpdateException that concerns that row,
 * ForgetAsync resets the row's tracking, BackOffAsync waits a short random time, and the loop
 * reads the row again. PeekNextValueAsync reads only an untracked copy and never saves.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;
using DbContext = Microsoft.EntityFrameworkCore.DbContext;

public class EnumerationFactoryRepository : IEnumerationFactoryRepository
{
    private readonly DbContext _context;

    /// <summary>
    /// Upper bound on save tries per call: the catch filter stops matching at attempt 10, so the
    /// tenth failure escapes to the caller.
    /// </summary>
    private const int CounterSaveAttempts = 10;

    public EnumerationFactoryRepository(DbContext context)
    {
        _context = context;
    }

    public async Task<string> GetNextValueAsync(string key, CancellationToken cancellationToken = default)
    {
        for (var attempt = 1; ; attempt++)
        {
            EnumerationFactory? factory = await _context.Set<EnumerationFactory>()
                .FirstOrDefaultAsync(e => e.Key == key, cancellationToken);

            // Remembered so that ForgetAsync knows whether to detach a new row or reload an
            // existing one.
            bool created = factory is null;

            factory ??= new EnumerationFactory
            {
                Key = key
            };

            if (created) await _context.Set<EnumerationFactory>().AddAsync(factory, cancellationToken);

            var next = factory.GenerateNextValue();

            try
            {
                await _context.SaveChangesAsync(cancellationToken);

                return next;
            }
            catch (DbUpdateException ex) when (IsAbout(ex, factory) && attempt < CounterSaveAttempts)
            {
                await ForgetAsync(factory, created, cancellationToken);

                await BackOffAsync(attempt, cancellationToken);
            }
        }
    }

    public async Task<string> PeekNextValueAsync(string key, int offset = 1, CancellationToken cancellationToken = default)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(offset, 1);

        EnumerationFactory? factory = await _context.Set<EnumerationFactory>()
            .AsNoTracking()
            .FirstOrDefaultAsync(e => e.Key == key, cancellationToken);

        // A missing row, or a CurrentValue that is not an integer, counts as 0.
        var number = int.TryParse(factory?.CurrentValue, out var parsed) ? parsed : 0;

        // Example: CurrentValue "41", Prefix "INV", Padding 6 and offset 2 give "INV000043". With
        // no row and offset 1, the result is "000001".
        return (factory?.Prefix ?? "")
            + (number + offset).ToString().PadLeft(factory?.Padding ?? 6, '0');
    }

    public async Task SetCurrentValueAsync(string key, string value, CancellationToken cancellationToken = default)
    {
        for (var attempt = 1; ; attempt++)
        {
            EnumerationFactory? factory = await _context.Set<EnumerationFactory>()
                .FirstOrDefaultAsync(e => e.Key == key, cancellationToken);

            bool created = factory is null;

            factory ??= new EnumerationFactory
            {
                Key = key
            };

            if (created) _context.Set<EnumerationFactory>().Add(factory);

            factory.SetCurrentValue(value);

            try
            {
                await _context.SaveChangesAsync(cancellationToken);

                return;
            }
            catch (DbUpdateException ex) when (IsAbout(ex, factory) && attempt < CounterSaveAttempts)
            {
                await ForgetAsync(factory, created, cancellationToken);

                await BackOffAsync(attempt, cancellationToken);
            }
        }
    }

    static bool IsAbout(DbUpdateException ex, EnumerationFactory factory)
    {
        // A failure with no entries can't be tied to any row, so it is treated as possibly about
        // this counter and retried.
        return ex.Entries.Count == 0 || ex.Entries.Any(entry => entry.Entity == factory);
    }

    static Task BackOffAsync(int attempt, CancellationToken cancellationToken)
    {
        // Waits at least 5 ms and less than 20 × attempt ms, for example 5 to 19 ms on the first
        // retry and 5 to 179 ms on the ninth.
        return Task.Delay(Random.Shared.Next(5, 20 * attempt), cancellationToken);
    }

    async Task ForgetAsync(EnumerationFactory factory, bool created, CancellationToken cancellationToken)
    {
        var entry = _context.Entry(factory);

        // A new entity is detached so that the next pass queries again and adds a fresh one. An
        // existing one is reloaded to pick up the stored values before the retry.
        if (created) entry.State = EntityState.Detached;

        else await entry.ReloadAsync(cancellationToken);
    }
}
