/*
 * Checks at construction that a method can be exposed and sorts its return type into one of three
 * shapes. It also builds a RemoteArgument for every parameter except a trailing CancellationToken.
 * InvokeAsync calls the method by reflection, awaits the task, and unwraps the result by the
 * stored shape. It uses the cached PropertyInfo objects for the task result and for
 * OperationResult's Response and Errors. A signature that cannot be supported throws
 * InvalidOperationException naming the method and the reason.
 */
using System.Reflection;
using System.Threading.Tasks;

namespace ValmeRex.Services.Remoting;

/// <summary>One method exposed to remote callers.</summary>
public sealed class RemoteMethodDescriptor
{
    /// <summary>
    /// _taskResult is set for both Task&lt;T&gt; shapes. _response and _errors are set only for the
    /// Operation shape.
    /// </summary>
    private readonly ResultShape _shape;
    private readonly PropertyInfo? _taskResult;
    private readonly PropertyInfo? _response;
    private readonly PropertyInfo? _errors;

    internal RemoteMethodDescriptor(MethodInfo method, RemoteAccess access)
    {
        Method = method;
        Access = access;
        if (method.IsGenericMethodDefinition)
            throw Unsupported(method, "generic methods cannot be bound from JSON");

        Type returnType = method.ReturnType;
        // A plain Task yields no value, so the response type is reported as object.
        if (returnType == typeof(Task))
        {
            _shape = ResultShape.None;
            ResponseType = typeof(object);
        }
        else if (returnType.IsGenericType &&
                 returnType.GetGenericTypeDefinition() == typeof(Task<>))
        {
            Type taskType = returnType.GetGenericArguments()[0];
            _taskResult = returnType.GetProperty(nameof(Task<>.Result));
            // Both OperationResult and OperationResult<T> are unwrapped.
            // Task<OperationResult<int>> gives the Operation shape with ResponseType int.
            // Task<OperationResult> gives object. Task<string> falls through to the Value shape
            // with ResponseType string.
            if (taskType == typeof(OperationResult) || (taskType.IsGenericType &&
                taskType.GetGenericTypeDefinition() == typeof(OperationResult<>)))
            {
                _shape = ResultShape.Operation;
                ResponseType = taskType == typeof(OperationResult)
                    ? typeof(object) : taskType.GetGenericArguments()[0];
                _response = taskType.GetProperty(nameof(OperationResult.Response));
                _errors = taskType.GetProperty(nameof(OperationResult.Errors));
            }
            else
            {
                _shape = ResultShape.Value;
                ResponseType = taskType;
            }
        }
        else
        {
            // Any other return type is rejected here, including void and non-task values.
            throw Unsupported(method, "it must return Task, Task<T> or Task<OperationResult<T>>");
        }

        ParameterInfo[] parameters = method.GetParameters();
        // One nullability context is reused to read every parameter's annotations.
        var nullability = new NullabilityInfoContext();
        var arguments = new List<RemoteArgument>();
        foreach (ParameterInfo parameter in parameters)
        {
            // The token is left out of Arguments and only its slot is recorded. For (Guid id,
            // CancellationToken ct), Arguments has one entry, ParameterCount is 2 and
            // CancellationTokenPosition is 1. A token placed anywhere but last throws.
            if (parameter.ParameterType == typeof(CancellationToken))
            {
                if (parameter.Position != parameters.Length - 1)
                    throw Unsupported(method, "a CancellationToken must be the last parameter");
                CancellationTokenPosition = parameter.Position;
                continue;
            }
            // ref, out and in parameters, as well as unnamed ones, cannot be filled from JSON.
            if (parameter.ParameterType.IsByRef || string.IsNullOrEmpty(parameter.Name))
                throw Unsupported(method, $"parameter '{parameter.Name}' cannot be sent as JSON");
            // Streams and delegates are also rejected, including their subtypes.
            if (typeof(Stream).IsAssignableFrom(parameter.ParameterType) ||
                typeof(Delegate).IsAssignableFrom(parameter.ParameterType))
                throw Unsupported(method, $"parameter '{parameter.Name}' cannot be sent as JSON");
            try
            {
                // Anything other than NotNull counts as nullable, so an Unknown state from
                // unannotated code allows null.
                arguments.Add(new RemoteArgument(
                    parameter,
                    nullability.Create(parameter).WriteState != NullabilityState.NotNull,
                    parameter.GetCustomAttribute<RemoteCallerAttribute>(),
                    parameter.GetCustomAttribute<RemoteSessionAttribute>()));
            }
            catch (InvalidOperationException ex)
            {
                // The message from RemoteArgument is rewrapped so that it names the method.
                throw Unsupported(method, ex.Message);
            }
        }

        Arguments = arguments;
        // This count includes the CancellationToken, so it can be one more than Arguments.Count.
        ParameterCount = parameters.Length;
    }

    public string Name => Method.Name;
    public MethodInfo Method { get; }
    public RemoteAccess Access { get; }
    public IReadOnlyList<RemoteArgument> Arguments { get; }
    public Type ResponseType { get; }
    internal int ParameterCount { get; }
    internal int? CancellationTokenPosition { get; }

    internal async Task<(object? Value, IReadOnlyList<string> Errors)> InvokeAsync(
        object service, object?[] arguments)
    {
        // The argument array must hold one slot for every parameter, in position order, including
        // the token. DoNotWrapExceptions lets the method's own exceptions propagate unchanged
        // instead of inside TargetInvocationException.
        var task = (Task)Method.Invoke(service, BindingFlags.DoNotWrapExceptions, null, arguments, null)!;
        await task.ConfigureAwait(false);
        // The None shape returns no value and no errors. The Value shape returns the task result
        // as it is.
        if (_shape == ResultShape.None) return (null, Array.Empty<string>());
        object? taskResult = _taskResult!.GetValue(task);
        if (_shape == ResultShape.Value) return (taskResult, Array.Empty<string>());
        // An Operation method must not complete with a null OperationResult, because Response and
        // Errors are read from it.
        if (taskResult is null)
            throw new InvalidOperationException($"{Method.DeclaringType?.Name}.{Name} returned a null result.");
        return ((object?)_response!.GetValue(taskResult), (IReadOnlyList<string>)_errors!.GetValue(taskResult)!);
    }

    private static InvalidOperationException Unsupported(MethodInfo method, string reason) =>
        new($"{method.DeclaringType?.Name}.{method.Name} cannot be called remotely: {reason}.");

    private enum ResultShape { None, Value, Operation }
}
