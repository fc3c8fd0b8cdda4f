namespace ValmeRex.Services.Remoting;

/// <summary>Marks a parameter that receives the calling user's ID or name.</summary>
[AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
public sealed class RemoteCallerAttribute : Attribute
{
    /// <summary>
    /// The default value means no group. Any other value requires a nullable parameter, which
    /// RemoteArgument checks.
    /// </summary>
    public RemoteAccess AllowNullFor { get; set; }
}
