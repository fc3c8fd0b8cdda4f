/*
 * Converts an employee's branch assignments between a stored JSON array of GUIDs and a list, and
 * checks a branch against that list; Parse reads what Format writes.
 */
using System.Text.Json;

namespace ValmeRex.Data.Models;

public static class EmployeeBranches
{
    public static List<Guid> Parse(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return [];
        }

        try
        {
            // Blank, malformed or JSON-null input gives an empty list, which WorksAt treats as
            // every branch.
            return JsonSerializer.Deserialize<List<Guid>>(json) ?? [];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    public static string? Format(IEnumerable<Guid>? branchIds)
    {
        // Empty GUIDs and duplicates are dropped, so [a, a, Guid.Empty] stores as ["a"]; nothing
        // left stores null.
        var ids = branchIds?.Where(id => id != Guid.Empty).Distinct().ToList();
        if (ids == null || ids.Count == 0)
        {
            return null;
        }

        return JsonSerializer.Serialize(ids);
    }

    /// <summary>Empty active set means all branches (legacy behaviour).</summary>
    public static bool WorksAt(IReadOnlyCollection<Guid> branchIds, Guid? branchId) =>
        branchId is not { } id || branchIds.Count == 0 || branchIds.Contains(id);
}
