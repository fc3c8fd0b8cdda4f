/*
 * IZoomHostController that offers no native zoom reset and does nothing when asked.
 */
namespace ValmeRex.Shared.UI.Services;

public sealed class NoOpZoomHostController : IZoomHostController
{
    public bool SupportsNativeReset => false;

    public Task ResetZoomAsync() => Task.CompletedTask;
}
