namespace ValmeRex.Shared.UI.Components.Primitives;

/// <summary>Size of a <see cref="StatusPill"/>.</summary>
public enum StatusSize
{
    Normal,
    Small
}
