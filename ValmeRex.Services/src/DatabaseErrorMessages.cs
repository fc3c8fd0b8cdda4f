/*
 * Maps raw database error text to one of three fixed messages by case-insensitive phrase matching,
 * and otherwise passes it through.
 */
namespace ValmeRex.Services;

/// <summary>Turns database provider errors into text the user can act on.</summary>
public static class DatabaseErrorMessages
{
    public const string ChangedMeanwhile =
        "Someone else changed this record while you were working on it. " +
        "Reload the page and try again.";

    public const string AlreadyExists =
        "A record with the same code or number already exists.";

    public const string SaveFailed = "The changes could not be saved. Please try again.";

    /// <summary>
    /// Null becomes empty and blank text is returned as given. Checks run in order, so text holding
    /// both a concurrency phrase and "duplicate key" yields ChangedMeanwhile, and the general save
    /// phrase applies only when neither earlier group matched.
    /// </summary>
    public static string Friendly(string? message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return message ?? string.Empty;
        }

        if ((Contains(message, "expected to affect") && Contains(message, "row(s)")) ||
            Contains(message, "Conflicts were detected for instance of entity type"))
        {
            return ChangedMeanwhile;
        }

        if (Contains(message, "duplicate key") ||
            Contains(message, "unique constraint") ||
            Contains(message, "UNIQUE constraint failed") ||
            Contains(message, "unique index"))
        {
            return AlreadyExists;
        }

        if (Contains(message, "An error occurred while saving the entity changes"))
        {
            return SaveFailed;
        }

        // Any other message, including ones that do not come from the database, is shown as
        // written.
        return message;
    }

    private static bool Contains(string message, string part)
        => message.Contains(part, StringComparison.OrdinalIgnoreCase);
}
