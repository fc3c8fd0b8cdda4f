namespace ValmeRex.Shared.UI.Services;

/// <summary>Authorization policy names of roles of trust, named after the permission they ask for.</summary>
public static class PolicyNames
{
    /// <summary>Someone who runs the clinic (staff credentials and the like).</summary>
    public const string RequireOperator = "administration.manage";
}

/// <summary>
/// The named policies that pages ask for in [Authorize(Policy = ...)]: each grants its permission,
/// or the legacy roles of the remote access group that carries the same permission.
/// </summary>
public static class PagePolicies
{
    public static readonly IReadOnlyList<string> Names =
    [
        "hr.read", PolicyNames.RequireOperator, AppScopes.SchedulingView, AppPermissions.Analytics.ViewTimeline,
        AppPermissions.Analytics.ViewStaffPerformance, ValmeRex.Reporting.Contracts.ReportingOperations.Read,
        ValmeRex.Reporting.Contracts.ReportingOperations.Write
    ];

    public static void AddPagePolicies(this Microsoft.AspNetCore.Authorization.AuthorizationOptions options)
    {
        foreach (var permission in Names.Distinct())
        {
            var legacyRoles = Enum.GetValues<ValmeRex.Services.Remoting.RemoteAccess>()
                .Select(ValmeRex.Services.Remoting.RemoteAccessPolicies.Requirement)
                .FirstOrDefault(requirement => requirement?.Permission == permission)?.LegacyRoles ?? [];
            options.AddPolicy(permission, policy => policy.RequireAssertion(context =>
                ValmeRex.Services.ClinicPermissionEvaluator.IsGranted(context.User, permission, legacyRoles)));
        }
    }
}
