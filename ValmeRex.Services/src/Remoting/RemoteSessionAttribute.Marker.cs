using System;
using System.Diagnostics.CodeAnalysis;

namespace ValmeRex.Services.Remoting;

/// <summary>
/// Has no members, so it only marks the parameter it sits on.
/// </summary>
public sealed partial class RemoteSessionAttribute : Attribute {
}
