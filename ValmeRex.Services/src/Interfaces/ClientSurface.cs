namespace ValmeRex.Services.Interfaces;

/// <summary>
/// The client surface attempting sign-in: a web browser (the default) or a native mobile build.
/// </summary>
public enum ClientSurface
{
    Web,
    Mobile
}
