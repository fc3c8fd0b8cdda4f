namespace ValmeRex.Shared.UI.Components.Primitives;

/// <summary>Semantic tone of a <see cref="StatusPill"/>; each maps to one status-pill modifier class.</summary>
public enum StatusTone
{
    Neutral,
    Brand,
    Success,
    Warning,
    Danger,
    Info,
    Muted
}
