/*
 * Carries either a successful value or an error code, an error message, an optional HTTP status
 * and a transient flag, built through Ok or Fail.
 */
namespace ValmeRex.Services.WhatsApp;

/// <summary>Outcome of a Meta Graph API call, without leaking <c>HttpResponseMessage</c> into the service interface.</summary>
public sealed class WhatsAppApiResult<T>
{
    public bool Success { get; init; }
    public T? Value { get; init; }
    public int? HttpStatus { get; init; }
    public string? ErrorCode { get; init; }
    public string? ErrorMessage { get; init; }
    public bool IsTransient { get; init; }

    public static WhatsAppApiResult<T> Ok(T value) =>
        new() { Success = true, Value = value };

    /// <summary>
    /// Success stays false here, and Value keeps its default.
    /// </summary>
    public static WhatsAppApiResult<T> Fail(
        string? errorCode, string errorMessage, bool isTransient, int? httpStatus = null) =>
        new() { ErrorCode = errorCode, ErrorMessage = errorMessage, IsTransient = isTransient, HttpStatus = httpStatus };
}
