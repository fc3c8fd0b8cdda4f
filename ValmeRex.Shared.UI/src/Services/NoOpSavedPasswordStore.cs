/*
 * Stands in where no login can be remembered: lookups find nothing and saves are dropped.
 */
namespace ValmeRex.Shared.UI.Services;

public sealed class NoOpSavedPasswordStore : ISavedPasswordStore
{
    public bool IsSupported => false;

    public Task<SavedPassword?> GetAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult<SavedPassword?>(null);

    /// <summary>
    /// Saving succeeds without storing anything.
    /// </summary>
    public Task SaveAsync(SavedPassword password, CancellationToken cancellationToken = default) =>
        Task.CompletedTask;
}
