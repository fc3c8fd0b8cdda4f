using ValmeRex.Services.Remoting;

namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Declares the intended Hybrid remote-data access level of a page.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class HybridPageAccessAttribute : Attribute
{
    /// <summary>
    /// The attribute is not inherited, so each page class must declare its own access level.
    /// </summary>
    public HybridPageAccessAttribute(RemoteAccess access)
    {
        Access = access;
    }

    public RemoteAccess Access { get; }
}
