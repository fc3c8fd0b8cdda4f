/*
 * Maps each RemoteAccess group to the permission name and role names that guard it, and builds the
 * grant check on that mapping. It also defines the transport-neutral data of a call: raw JSON
 * arguments keyed by name, a response holding a value and an error list, and a dispatch status
 * that is later mapped to HTTP. IsGranted settles ServerOnly and AnyClinicUser itself. It sends
 * every other group through Requirement to ClinicPermissionEvaluator.
 */
using System.Security.Claims;
using System.Text.Json;

namespace ValmeRex.Services.Remoting;

/// <summary>Server-side mapping from presentation groups to grantable operations.</summary>
public static class RemoteAccessPolicies
{
    /// <summary>
    /// Public so code outside this class can refer to the same permission name that Administration
    /// uses.
    /// </summary>
    public const string AdministrationPermission = "administration.manage";

    /// <summary>
    /// Each entry pairs a permission name with role names. Both are passed together to
    /// ClinicPermissionEvaluator as the permission and its LegacyRoles.
    /// </summary>
    private static readonly RemotePermission Clinical =
        new("examinations.view", ["Doctor"]);
    private static readonly RemotePermission Patients =
        new("patients.view", ["Doctor", "Receptionist"]);
    private static readonly RemotePermission FrontDesk =
        new("bookings.view", ["Doctor", "Receptionist"]);
    private static readonly RemotePermission Billing =
        new("billing.view", ["Accountant", "Receptionist"]);
    private static readonly RemotePermission Reports =
        new("reports.view", ["Doctor", "Receptionist", "Accountant"]);
    /// <summary>
    /// Unlike the other groups, this one has an empty role list.
    /// </summary>
    private static readonly RemotePermission Administration =
        new(AdministrationPermission, Array.Empty<string>());

    /// <param name="access">The protected business group being checked.</param>
    public static RemotePermission? Requirement(RemoteAccess access) => access switch
    {
        RemoteAccess.Clinical => Clinical,
        RemoteAccess.Patients => Patients,
        RemoteAccess.FrontDesk => FrontDesk,
        RemoteAccess.Billing => Billing,
        RemoteAccess.Reports => Reports,
        RemoteAccess.Administration => Administration,
        _ => null
    };

    /// <summary>True when the user may use every method protected by the named group.</summary>
    public static bool IsGranted(RemoteAccess access, ClaimsPrincipal user)
    {
        // ServerOnly is refused for every user. AnyClinicUser needs only an authenticated
        // identity. Any group that Requirement does not map returns false. For example, Billing
        // checks "billing.view" together with Accountant and Receptionist.
        ArgumentNullException.ThrowIfNull(user);
        return access switch
        {
            RemoteAccess.ServerOnly => false,
            RemoteAccess.AnyClinicUser => user.Identity?.IsAuthenticated == true,
            _ => Requirement(access) is { } requirement &&
                ClinicPermissionEvaluator.IsGranted(user, requirement.Permission, requirement.LegacyRoles)
        };
    }
}

/// <summary>A decoded JSON request before cataloged execution.</summary>
public sealed class RemoteCallRequest
{
    /// <summary>
    /// Values stay as undecoded JsonElement until they are bound. The collection starts empty, so
    /// it is not null after default construction.
    /// </summary>
    public Dictionary<string, JsonElement> Arguments { get; set; } = [];
}

/// <summary>Uniform JSON response for business operations.</summary>
public sealed class RemoteCallResponse
{
    /// <summary>
    /// Null when there is no value to return. Errors starts empty, never null, unless it is set to
    /// null.
    /// </summary>
    public JsonElement? Response { get; set; }
    public List<string> Errors { get; set; } = [];
}

/// <summary>Transport-independent dispatch outcome before HTTP status mapping.</summary>
public sealed class RemoteDispatchResult
{
    /// <summary>
    /// Private, so results come only from the factories below. Completed carries a response,
    /// Invalid carries an error message, and NotFound and Forbidden carry neither.
    /// </summary>
    private RemoteDispatchResult(
        RemoteDispatchStatus status,
        RemoteCallResponse? response = null,
        string? error = null)
    {
        Status = status;
        Response = response;
        Error = error;
    }

    public RemoteDispatchStatus Status { get; }
    public RemoteCallResponse? Response { get; }
    public string? Error { get; }

    internal static RemoteDispatchResult Completed(RemoteCallResponse response) =>
        new(RemoteDispatchStatus.Completed, response);
    internal static RemoteDispatchResult NotFound() => new(RemoteDispatchStatus.NotFound);
    internal static RemoteDispatchResult Forbidden() => new(RemoteDispatchStatus.Forbidden);
    internal static RemoteDispatchResult Invalid(string error) =>
        new(RemoteDispatchStatus.Invalid, error: error);
}
