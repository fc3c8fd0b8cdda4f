namespace ValmeRex.Shared.UI.Services;

/// <summary>Remembers the sign-in of this device, where the host has somewhere safe to keep it.</summary>
public interface ISavedPasswordStore
{
    bool IsSupported { get; }

    Task<SavedPassword?> GetAsync(CancellationToken cancellationToken = default);

    Task SaveAsync(SavedPassword password, CancellationToken cancellationToken = default);
}
