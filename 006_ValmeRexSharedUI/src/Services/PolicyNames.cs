namespace ValmeRex.Shared.UI.Services;

/// <summary>Authorization policy names of roles of trust, named after the permission they ask for.</summary>
public static class PolicyNames
{
    /// <summary>Someone who runs the clinic (staff credentials and the like).</summary>
    public const string RequireOperator = "administration.manage";
}
