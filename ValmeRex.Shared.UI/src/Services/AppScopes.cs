namespace ValmeRex.Shared.UI.Services;

/// <summary>Authorization policy names of whole work areas, named after the permission they ask for.</summary>
public static class AppScopes
{
    public const string SchedulingView = "bookings.view";
}
