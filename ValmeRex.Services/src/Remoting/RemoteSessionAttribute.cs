namespace ValmeRex.Services.Remoting;

/// <summary>Marks a Guid? parameter that receives the session ID.</summary>
[AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
public sealed partial class RemoteSessionAttribute : Attribute;
