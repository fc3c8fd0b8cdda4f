/*
 * Holds two init-only host flags, both false unless set.
 */
namespace ValmeRex.Shared.UI.Services;

public sealed class HostMode
{
    public bool IsHybrid { get; init; }
    public bool IsMobile { get; init; }
}
