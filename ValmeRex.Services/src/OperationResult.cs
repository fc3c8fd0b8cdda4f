namespace ValmeRex.Services;

/// <summary>
/// Generic wrapper used by all service operations.
/// Validation errors are returned here (not thrown), so callers can
/// uniformly handle both success and validation failure.
/// </summary>
public class OperationResult<T>
{
    /// <summary>Holds the result data when the operation succeeds.</summary>
    public T? Response { get; set; }

    /// <summary>
    /// True when no validation errors were recorded.
    /// Callers check this before using <see cref="Response"/>.
    /// </summary>
    public bool Valid => Errors.Count == 0;

    /// <summary>Appends a single validation error message.</summary>
    public void AddError(string error) => Errors.Add(DatabaseErrorMessages.Friendly(error));

    /// <summary>Appends multiple validation error messages.</summary>
    public void AddErrors(IEnumerable<string> errors)
        => Errors.AddRange(errors.Select(DatabaseErrorMessages.Friendly));

    /// <summary>Not-found convenience: "Patient not found."</summary>
    public void AddNotFoundError(string entityName) =>
        Errors.Add($"{entityName} not found.");

    /// <summary>Uniqueness convenience: "Patient number already exists."</summary>
    public void AddAlreadyExistsError(string fieldName) =>
        Errors.Add($"{fieldName} already exists.");

    /// <summary>
    /// Records an exception's message as an error, made friendly where it is
    /// a recognised database error.
    /// </summary>
    public void AddException(Exception ex) =>
        AddError(ex.Message);

    /// <summary>Returns all error messages joined by newlines for display.</summary>
    public string GetErrorMessage() =>
        string.Join(Environment.NewLine, Errors);

    /// <summary>Factory: wraps a successful result value.</summary>
    public static OperationResult<T> Success(T response) =>
        new() { Response = response };

    /// <summary>Factory: wraps a single validation error message.</summary>
    public static OperationResult<T> Failure(string error)
    {
        var result = new OperationResult<T>();
        // Goes through AddError, so provider text is made friendly. A null or blank error still
        // adds an entry, and Valid becomes false.
        result.AddError(error);
        return result;
    }

    /// <summary>Factory: wraps multiple validation error messages.</summary>
    public static OperationResult<T> Failure(IEnumerable<string> errors)
    {
        var result = new OperationResult<T>();
        // Each message is translated on its own. An empty sequence leaves Errors empty, so the
        // result is Valid.
        result.AddErrors(errors);
        return result;
    }

    /// <summary>Internal error list; prefer the Add* methods for population.</summary>
    public List<string> Errors { get; } = [];
}
