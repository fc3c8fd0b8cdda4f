namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Authorization policy names that pages name by feature. Each policy is named after the
/// permission claim it asks for (see ClinicRoleDefaults.GrantablePermissions); the host registers
/// them.
/// </summary>
public static class AppPermissions
{
    public static class Analytics
    {
        public const string ViewTimeline = "reports.view";
        public const string ViewStaffPerformance = "reports.view";
    }
}
