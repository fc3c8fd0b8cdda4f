namespace ValmeRex.Shared.UI.Services;

/// <summary>Lets the zoom indicator reset the page zoom through the host window, where it can.</summary>
public interface IZoomHostController
{
    bool SupportsNativeReset { get; }

    Task ResetZoomAsync();
}
