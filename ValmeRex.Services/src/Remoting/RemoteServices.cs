/*
 * Exposes interfaces marked with RemoteServiceAttribute as remotely callable services. The catalog
 * scans this assembly once and builds descriptors keyed by service name and by interface type, and
 * each descriptor holds its callable methods with their resolved access level. The dispatcher
 * finds a service and method by name and checks the tenant and access claims. It then binds JSON
 * arguments plus server-side values taken from the caller's claims, resolves the implementation
 * from the service provider and serializes the result. All JSON reading and writing shares one
 * frozen options instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ValmeRex.Services.Remoting;

public static class RemoteServiceCatalog {
    /// <summary>
    /// Built once during type initialization, and sorting by name gives All a stable ordinal order.
    /// The ToDictionary calls below throw if two interfaces map to the same service name, which
    /// fails the whole type initializer.
    /// </summary>
    private static readonly RemoteServiceDescriptor[] Descriptors =
        typeof(RemoteServiceCatalog).Assembly.GetTypes()
            .Where(type => type.IsInterface && type.IsDefined(typeof(RemoteServiceAttribute), false))
            .OrderBy(type => type.Name, StringComparer.Ordinal)
            .Select(RemoteServiceDescriptor.Create)
            .ToArray();

    /// <summary>
    /// Case-insensitive, so a client may send "billing" for a service named "Billing".
    /// </summary>
    private static readonly IReadOnlyDictionary<string, RemoteServiceDescriptor> ByName =
        Descriptors.ToDictionary(item => item.Name, StringComparer.OrdinalIgnoreCase);

    private static readonly IReadOnlyDictionary<Type, RemoteServiceDescriptor> ByType =
        Descriptors.ToDictionary(item => item.InterfaceType);

    public static IReadOnlyList<RemoteServiceDescriptor> All { get; } = Descriptors;

    public static bool TryGet(string name, [MaybeNullWhen(false)] out RemoteServiceDescriptor descriptor) =>
        ByName.TryGetValue(name, out descriptor);

    public static bool TryGet(Type interfaceType, [MaybeNullWhen(false)] out RemoteServiceDescriptor descriptor) =>
        ByType.TryGetValue(interfaceType, out descriptor);
}

public sealed class RemoteServiceDescriptor {
    private readonly IReadOnlyDictionary<string, RemoteMethodDescriptor> _methods;

    private RemoteServiceDescriptor(Type interfaceType, RemoteAccess access,
        IReadOnlyDictionary<string, RemoteMethodDescriptor> methods) {
        Name = NameFor(interfaceType);
        InterfaceType = interfaceType;
        Access = access;
        _methods = methods;
    }

    public string Name { get; }
    public Type InterfaceType { get; }
    public RemoteAccess Access { get; }
    public IEnumerable<RemoteMethodDescriptor> Methods => _methods.Values;

    public bool TryGetMethod(string name, [MaybeNullWhen(false)] out RemoteMethodDescriptor method) =>
        _methods.TryGetValue(name, out method);

    /// <summary>
    /// Example: "ValmeRexAgenda" becomes "ClinicAgenda" and "IBilling" becomes "Billing", while
    /// "Index" keeps its name because its second letter is lowercase. The prefix check is tried
    /// before the I-prefix check.
    /// </summary>
    public static string NameFor(Type interfaceType) =>
        interfaceType.Name.StartsWith("ValmeRex", StringComparison.Ordinal) ? "Clinic" + interfaceType.Name["ValmeRex".Length..] :
        interfaceType.Name.Length > 1 && interfaceType.Name[0] == 'I' && char.IsUpper(interfaceType.Name[1])
            ? interfaceType.Name[1..]
            : interfaceType.Name;

    public static RemoteServiceDescriptor Create(Type interfaceType) {
        ArgumentNullException.ThrowIfNull(interfaceType);
        if (!interfaceType.IsInterface)
            throw new ArgumentException(interfaceType.Name + " must be an interface.", nameof(interfaceType));

        var service = interfaceType.GetCustomAttribute<RemoteServiceAttribute>(false)
            ?? throw new ArgumentException(interfaceType.Name + " is not marked [RemoteService].", nameof(interfaceType));

        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var methods = new Dictionary<string, RemoteMethodDescriptor>(StringComparer.OrdinalIgnoreCase);

        // Methods of inherited interfaces are included, so a name declared in both a base and a
        // derived interface also counts as an overload. Names are recorded before the access
        // check, so a hidden method still blocks another method with the same name.
        foreach (MethodInfo method in interfaceType.GetMethods()
            .Concat(interfaceType.GetInterfaces().SelectMany(i => i.GetMethods()))) {
            if (!names.Add(method.Name))
                throw new InvalidOperationException(interfaceType.Name + "." + method.Name + " is overloaded; remote methods must have unique names.");
            // A method-level attribute overrides the service default. None hides the method, so a
            // call to it gets NotFound rather than Forbidden.
            var access = method.GetCustomAttribute<RemoteAccessAttribute>(false)?.Access ?? service.Access;
            if (access == RemoteAccess.None) continue;
            methods[method.Name] = new RemoteMethodDescriptor(method, access);
        }

        return new RemoteServiceDescriptor(interfaceType, service.Access, methods);
    }
}

/// <summary>
/// Read only from the interface itself, so each service interface must carry its own attribute
/// rather than inheriting one.
/// </summary>
[AttributeUsage(AttributeTargets.Interface, Inherited = false)]
public sealed class RemoteServiceAttribute : Attribute {
    public RemoteServiceAttribute(RemoteAccess access) => Access = access;
    public RemoteAccess Access { get; }
}

public sealed class RemoteServiceDispatcher {
    public const int MaxRequestBytes = 30_000_000;
    private const int MaxEchoedNameLength = 100;

    private readonly IServiceProvider _services;
    private readonly ILogger<RemoteServiceDispatcher> _logger;

    public RemoteServiceDispatcher(IServiceProvider services, ILogger<RemoteServiceDispatcher> logger) {
        _services = services;
        _logger = logger;
    }

    /// <summary>
    /// Checks run in a fixed order: an unknown service or method gives NotFound, a missing tenant
    /// or denied access gives Forbidden, and binding can still fail before any implementation is
    /// resolved.
    /// </summary>
    public async Task<RemoteDispatchResult> DispatchAsync(string service, string method,
        RemoteCallRequest request, ClaimsPrincipal user, CancellationToken cancellationToken = default) {
        ArgumentNullException.ThrowIfNull(user);
        if (!RemoteServiceCatalog.TryGet(service, out var descriptor) ||
            !descriptor.TryGetMethod(method, out var target))
            return RemoteDispatchResult.NotFound();

        // The tenant claim must parse as a Guid other than Guid.Empty; a missing or malformed
        // claim is treated like a denied policy.
        if (!HasTenant(user) || !RemoteAccessPolicies.IsGranted(target.Access, user))
            return Denied(descriptor, target, user);

        // Forbidden results from caller binding are routed through Denied so they are logged,
        // while Invalid results pass back unchanged.
        RemoteDispatchResult? bindingResult = BindArguments(target, request?.Arguments, user, cancellationToken, out var arguments);
        if (bindingResult is not null)
            return bindingResult.Status == RemoteDispatchStatus.Forbidden
                ? Denied(descriptor, target, user)
                : bindingResult;

        object implementation = _services.GetRequiredService(descriptor.InterfaceType);
        var (responseValue, errors) = await target.InvokeAsync(implementation, arguments).ConfigureAwait(false);
        // Serialized with the method's declared response type rather than the runtime type, and a
        // null result leaves Response null instead of a JSON null element.
        var response = new RemoteCallResponse {
            Response = responseValue is null ? null : JsonSerializer.SerializeToElement(responseValue, target.ResponseType, RemoteServiceJson.Options),
            Errors = errors.ToList()
        };
        return RemoteDispatchResult.Completed(response);
    }

    private RemoteDispatchResult Denied(RemoteServiceDescriptor descriptor, RemoteMethodDescriptor target, ClaimsPrincipal user) {
        _logger.LogWarning("Denied remote call {Service}.{Method} for user {UserId}.", descriptor.Name, target.Name,
            user.FindFirst(ClaimTypes.NameIdentifier)?.Value);
        return RemoteDispatchResult.Forbidden();
    }

    private static bool HasTenant(ClaimsPrincipal user) =>
        Guid.TryParse(user.FindFirst("TenantId")?.Value, out var tenant) && tenant != Guid.Empty;

    private static RemoteDispatchResult? BindArguments(RemoteMethodDescriptor target,
        IReadOnlyDictionary<string, JsonElement>? supplied, ClaimsPrincipal user,
        CancellationToken cancellationToken, out object?[] arguments) {
        // The cancellation token is placed by position and is not looked up among the supplied
        // names.
        arguments = new object?[target.ParameterCount];
        if (target.CancellationTokenPosition is { } cancellationPosition) arguments[cancellationPosition] = cancellationToken;
        var values = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
        // Names are compared case-insensitively, so "id" and "Id" in one request count as a
        // duplicate, and any unknown name fails the whole call. Echo limits the client's name in
        // error text.
        foreach ((string name, JsonElement value) in supplied ?? new Dictionary<string, JsonElement>()) {
            if (!values.TryAdd(name, value)) return RemoteDispatchResult.Invalid($"Argument '{Echo(name)}' was supplied more than once.");
            if (!target.Arguments.Any(argument => string.Equals(argument.Name, name, StringComparison.OrdinalIgnoreCase)))
                return RemoteDispatchResult.Invalid($"'{Echo(name)}' is not an argument of {target.Name}.");
        }
        foreach (RemoteArgument argument in target.Arguments) {
            bool provided = values.TryGetValue(argument.Name, out var json);
            // For caller arguments the client's value is never deserialized. Only whether a
            // non-null value was sent matters, and the real value comes from claims.
            if (argument.IsCaller) {
                RemoteDispatchResult? callerProblem = BindCaller(argument, provided && json.ValueKind != JsonValueKind.Null, user, out object? caller);
                if (callerProblem is not null) return callerProblem;
                arguments[argument.Position] = caller;
                continue;
            }
            if (argument.IsSession) {
                // Taken from the SessionFamilyId claim; an absent or malformed claim binds null.
                arguments[argument.Position] = Guid.TryParse(user.FindFirst("SessionFamilyId")?.Value, out var session) ? session : null;
                continue;
            }
            object? value;
            if (provided) {
                // A mismatched value, such as "abc" for an int argument, yields "is not a valid
                // Int32" instead of an exception.
                try { value = JsonSerializer.Deserialize(json, argument.Type, RemoteServiceJson.Options); }
                catch (Exception ex) when (ex is JsonException or NotSupportedException)
                { return RemoteDispatchResult.Invalid($"Argument '{argument.Name}' is not a valid {argument.Type.Name}."); }
            } else if (argument.IsOptional) value = argument.DefaultValue;
            else return RemoteDispatchResult.Invalid($"Argument '{argument.Name}' is required.");
            // A JSON null deserializes to null, so an explicit null for a non-nullable argument is
            // reported the same way as a missing one.
            if (value is null && !argument.AllowsNull) return RemoteDispatchResult.Invalid($"Argument '{argument.Name}' is required.");
            arguments[argument.Position] = value;
        }
        return null;
    }

    private static RemoteDispatchResult? BindCaller(RemoteArgument argument, bool clientSentValue,
        ClaimsPrincipal user, out object? value) {
        value = null;
        // Anonymous binding applies only when the client sent nothing or a JSON null and the
        // argument names an access level. The caller must then hold that level, and the argument
        // binds null. Sending any non-null value skips this branch and forces binding from
        // identity claims.
        if (!clientSentValue && argument.AllowNullFor != RemoteAccess.None) {
            if (!RemoteAccessPolicies.IsGranted(argument.AllowNullFor, user))
                return RemoteDispatchResult.Forbidden();
            return null; // legitimately anonymous
        }
        // Caller ids need a NameIdentifier claim that parses as a non-empty Guid. Other caller
        // arguments take the Name claim's string, and a missing claim gives Forbidden.
        if (argument.IsCallerId) {
            if (!Guid.TryParse(user.FindFirst(ClaimTypes.NameIdentifier)?.Value, out var id) || id == Guid.Empty)
                return RemoteDispatchResult.Forbidden();
            value = id;
            return null;
        }
        value = user.FindFirst(ClaimTypes.Name)?.Value;
        return value is null ? RemoteDispatchResult.Forbidden() : null;
    }

    /// <summary>
    /// A 250-character name is echoed as its first 100 characters, while shorter names pass through
    /// unchanged.
    /// </summary>
    private static string Echo(string name) => name.Length <= MaxEchoedNameLength
        ? name : name[..MaxEchoedNameLength];
}

public static class RemoteServiceJson {
    public static JsonSerializerOptions Options { get; } = CreateOptions();

    private static JsonSerializerOptions CreateOptions() {
        // Web defaults use camelCase names and case-insensitive property matching.
        // MakeReadOnly(true) fills in the default type resolver and freezes the instance, so later
        // callers cannot change the shared Options.
        var options = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        options.MakeReadOnly(true);
        return options;
    }
}
