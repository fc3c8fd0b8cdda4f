namespace ValmeRex.Shared.UI.Services;

/// <summary>Where a reported call came from: the phone line device, or a number typed in by hand.</summary>
public enum IncomingCallSource
{
    Device,
    Manual
}
