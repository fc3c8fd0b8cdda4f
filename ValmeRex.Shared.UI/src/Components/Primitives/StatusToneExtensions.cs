using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Primitives;

/// <summary>Maps MudBlazor colors, as older status code returns them, onto status-pill tones.</summary>
public static class StatusToneExtensions
{
    public static StatusTone ToStatusTone(this Color color) => color switch
    {
        Color.Success => StatusTone.Success,
        Color.Warning => StatusTone.Warning,
        Color.Error => StatusTone.Danger,
        Color.Info => StatusTone.Info,
        Color.Primary or Color.Secondary or Color.Tertiary => StatusTone.Brand,
        Color.Surface => StatusTone.Muted,
        _ => StatusTone.Neutral,
    };
}
