namespace ValmeRex.Services.Remoting;

/// <summary>Names the access group that protects a remotely callable method.</summary>
[AttributeUsage(AttributeTargets.Method, Inherited = false)]
public sealed class RemoteAccessAttribute : Attribute
{
    /// <summary>
    /// With Inherited = false, an overriding method does not pick this attribute up from its base.
    /// </summary>
    public RemoteAccessAttribute(RemoteAccess access)
    {
        Access = access;
    }

    public RemoteAccess Access { get; }
}
