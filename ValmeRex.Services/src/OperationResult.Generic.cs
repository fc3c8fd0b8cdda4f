namespace ValmeRex.Services;

/// <summary>
/// Non-generic wrapper for operations with no return value.
/// Inherits all error-tracking and factory members from the generic form.
/// </summary>
public class OperationResult : OperationResult<object>
{
    /// <summary>Factory: wraps a successful result with no value.</summary>
    public static new OperationResult Success() =>
        new();

    /// <summary>Factory: wraps a single validation error message.</summary>
    public static new OperationResult Failure(string error)
    {
        var result = new OperationResult();
        // Returns the non-generic type. The inherited Failure for several errors still returns
        // OperationResult<object>.
        result.AddError(error);
        return result;
    }
}
