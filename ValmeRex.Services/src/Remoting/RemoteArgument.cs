/*
 * Captures from one reflected parameter what is needed to fill that argument in a call: name,
 * type, position, optionality, nullability and a fallback default. The constructor also checks the
 * [RemoteSession] and [RemoteCaller] markers and throws InvalidOperationException for a shape it
 * cannot fill, so a bad signature fails while RemoteMethodDescriptor is being built.
 */
using System.Reflection;

namespace ValmeRex.Services.Remoting;

/// <summary>One bindable command method argument.</summary>
public sealed class RemoteArgument
{
    internal RemoteArgument(
        ParameterInfo parameter, bool allowsNull,
        RemoteCallerAttribute? caller, RemoteSessionAttribute? session = null)
    {
        Name = parameter.Name!;
        Type = parameter.ParameterType;
        Position = parameter.Position;
        IsOptional = parameter.IsOptional;
        AllowsNull = allowsNull;
        // The declared default is used when it is non-null. Otherwise a non-nullable value type
        // gets its zero value and everything else gets null. For example, int n = 5 gives 5, a
        // plain int gives 0, and int? or string gives null.
        DefaultValue = parameter.HasDefaultValue && parameter.DefaultValue is not null
            ? parameter.DefaultValue
            : Type.IsValueType && Nullable.GetUnderlyingType(Type) is null
                ? Activator.CreateInstance(Type)
                : null;

        if (session is not null)
        {
            // A session parameter must be exactly Guid?, so Guid and string are rejected. It
            // cannot also be a caller parameter. The early return leaves IsCaller false and
            // AllowNullFor at its default.
            if (caller is not null || Type != typeof(Guid?))
                throw new InvalidOperationException(
                    $"[RemoteSession] parameter '{Name}' must be a Guid? session ID and cannot also be [RemoteCaller].");
            IsSession = true;
            return;
        }

        if (caller is null) return;
        // A caller parameter may be Guid, Guid? or string.
        if ((Nullable.GetUnderlyingType(Type) ?? Type) != typeof(Guid) && Type != typeof(string))
            throw new InvalidOperationException(
                $"[RemoteCaller] parameter '{Name}' must be a Guid user ID or a string user name.");
        // A non-default AllowNullFor is accepted only on a parameter whose nullability state
        // allows null.
        if (caller.AllowNullFor != default(RemoteAccess) && !allowsNull)
            throw new InvalidOperationException(
                $"[RemoteCaller] parameter '{Name}' sets AllowNullFor but cannot be null.");
        IsCaller = true;
        AllowNullFor = caller.AllowNullFor;
    }

    public string Name { get; }
    public Type Type { get; }
    public int Position { get; }
    public bool IsOptional { get; }
    public bool AllowsNull { get; }
    public bool IsCaller { get; }
    public bool IsSession { get; }
    public RemoteAccess AllowNullFor { get; }
    /// <summary>
    /// True for Guid or Guid?, and false for a string user name.
    /// </summary>
    internal bool IsCallerId => (Nullable.GetUnderlyingType(Type) ?? Type) == typeof(Guid);
    internal object? DefaultValue { get; }
}
